/*
 * Builds the query URL for an update request from the language code, product name, last seen
 * number and validation schema. A subclass then adds its own parameters, and a Chk checksum over
 * all parameters is appended last. The validation result is cached in a tri-state flag that every
 * setter resets to Unknown, so Validate runs again only after a change.
 */
using System;
using System.Runtime.InteropServices;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Update.Communication
{
	[ComVisible(false)]
	public abstract class ProductUpdateRequestBuilder
	{
		TriState _isValid = TriState.Unknown;
		/// <summary>
		/// int.MinValue and long.MinValue mark unset values, and Validate fails while either is
		/// still at that mark.
		/// </summary>
		int _validationSchema = int.MinValue;
		string _languageCode = TextResource.ISO639_1_LanguageCode(2057);
		string _productName = string.Empty;
		long _lastSeenNumber = long.MinValue;

		protected TriState IsValid
		{
			set { _isValid = value; }
		}

		public int ValidationSchema
		{
			get { return _validationSchema; }
			set
			{
				_validationSchema = value;
				_isValid = TriState.Unknown;
			}
		}

		public string ISO639_1_LanguageCode
		{
			get { return _languageCode; }
			set
			{
				_languageCode = value;
				_isValid = TriState.Unknown;
			}
		}

		public string ProductName
		{
			get { return _productName; }
			set
			{
				_productName = value;
				_isValid = TriState.Unknown;
			}
		}

		public long LastSeenNumber
		{
			get { return _lastSeenNumber; }
			set
			{
				_lastSeenNumber = value;
				_isValid = TriState.Unknown;
			}
		}

		public string BuildUpdateRequestUrl()
		{
			return BuildUpdateRequestUrl(true);
		}

		protected string BuildUpdateRequestUrl(bool validate)
		{
			if (validate && _isValid == TriState.Unknown)
			{
				// The result is cached, so after a failed validation later calls return null until
				// a setter resets the flag.
				_isValid = (Validate() ? TriState.True : TriState.False);
			}

			if (!validate || _isValid == TriState.True)
			{
				QueryString url = new QueryString("http://update.pellalor.com/Enterprise/Service.axd?Action=QueryUpdate");

				// Lang is left out when the code is empty or "en".
				if (!String.IsNullOrEmpty(ISO639_1_LanguageCode) && ISO639_1_LanguageCode != "en")
				{
					url.SetParameter("Lang", ISO639_1_LanguageCode);
				}

				url.SetParameter("Lsn", Convert.ToString(LastSeenNumber));
				url.SetParameter("ProductName", ProductName);
				url.SetParameter("Schema", Convert.ToString(ValidationSchema));

				// Subclass parameters are added before the checksum so that the checksum covers
				// them.
				BuildUpdateRequestUrlCallback(url);

				// The checksum is computed from url.Make(), which holds every parameter set so
				// far; GenerateChecksum skips any Chk parameter, so the value never depends on
				// itself.
				url.SetParameter("Chk", ProductUpdateRequestBuilderProvider.GenerateChecksum(url.Make(), ValidationSchema));

				return url.All;
			}

			return null;
		}

		public override string ToString()
		{
			// Builds without validation, so text is produced even for incomplete settings.
			return BuildUpdateRequestUrl(false);
		}

		public bool Validate()
		{
			return (_validationSchema != int.MinValue &&
				_lastSeenNumber != long.MinValue &&
				!String.IsNullOrEmpty(_productName) &&
				ValidateCallback());
		}

		protected abstract void BuildUpdateRequestUrlCallback(QueryString url);
		protected abstract bool ValidateCallback();
	}
}
