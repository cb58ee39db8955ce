/*
 * Request builder that uses validation schema 3 for its checksum and sends update schema 4. It
 * adds AutoUpdate, ReleaseType, ResForm and UpdateKey only when they differ from their defaults.
 * Validation needs validation schema 3 or 4, update schema 4 and a request type other than
 * Unknown.
 */
using System;
using System.Runtime.InteropServices;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Update.Communication
{
	[ComVisible(false)]
	public class ProductUpdateRequestBuilderV4 : ProductUpdateRequestBuilder
	{
		/// <summary>
		/// int.MinValue marks an unset schema; the constructor sets 4.
		/// </summary>
		int _updateProductSchema = int.MinValue;
		ProductUpdateRequestTypeEnum _updateRequestType = ProductUpdateRequestTypeEnum.Release;
		bool _isAutoUpdate = true;
		ProductUpdateResponseFormatEnum _responseFormat = ProductUpdateResponseFormatEnum.PlainText;
		string _updateKey = String.Empty;

		public ProductUpdateRequestBuilderV4()
			: base()
		{
			// With schema 3 the provider hashes the lowercased parameter text with MD5 over
			// SHA-384.
			ValidationSchema = 3; // The validation schema is V3
			UpdateProductSchema = 4; // The update production schema is V4
			_updateRequestType = ProductUpdateRequestTypeEnum.Release;
		}

		public string UpdateKey
		{
			get { return _updateKey; }
			set
			{
				_updateKey = value;
				base.IsValid = TriState.Unknown;
			}
		}

		/// <summary>
		/// There is no setter and the field is private, so the format stays PlainText and ResForm
		/// is not added.
		/// </summary>
		public ProductUpdateResponseFormatEnum ResponseFormat
		{
			get { return _responseFormat; }
		}

		public int UpdateProductSchema
		{
			get { return _updateProductSchema; }
			set
			{
				_updateProductSchema = value;
				base.IsValid = TriState.Unknown;
			}
		}

		public ProductUpdateRequestTypeEnum UpdateRequestType
		{
			get { return _updateRequestType; }
		}

		public bool IsAutoUpdate
		{
			get { return _isAutoUpdate; }
			set
			{
				_isAutoUpdate = value;
				base.IsValid = TriState.Unknown;
			}
		}

		protected override void BuildUpdateRequestUrlCallback(QueryString url)
		{
			// Auto-update
			if (!IsAutoUpdate)
			{
				// AutoUpdate is sent only as "0"; the default of true sends nothing.
				url.SetParameter("AutoUpdate", "0");
			}

			// Update product schema
			url.SetParameter("UpdateSchema", Convert.ToString(UpdateProductSchema));

			// Update request type
			if (UpdateRequestType != ProductUpdateRequestTypeEnum.Release)
			{
				// The enum's integer value is sent, and only for types other than Release.
				url.SetParameter("ReleaseType", Convert.ToString((int)UpdateRequestType));
			}

			// Response format
			if (ResponseFormat != ProductUpdateResponseFormatEnum.PlainText)
			{
				url.SetParameter("ResForm", Convert.ToString((int)ResponseFormat));
			}

			// Update key
			if (!String.IsNullOrEmpty(UpdateKey))
			{
				url.SetParameter("UpdateKey", UpdateKey);
			}
		}

		protected override bool ValidateCallback()
		{
			// Validation schema 4 is accepted as well, and with it the provider hashes by double
			// MD5.
			if (ValidationSchema == 3 || ValidationSchema == 4)
			{
				if (_updateProductSchema == 4)
				{
					// Any other update schema fails validation; for example, setting
					// UpdateProductSchema to 5 makes BuildUpdateRequestUrl return null.
					return (_updateRequestType != ProductUpdateRequestTypeEnum.Unknown);
				}
			}

			return false;
		}
	}
}
