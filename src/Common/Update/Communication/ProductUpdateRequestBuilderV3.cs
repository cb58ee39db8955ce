/*
 * Request builder for validation schema 3, which adds no parameters of its own; its checksum is
 * MD5 over SHA-384 of the lowercased parameter text.
 */
using System;
using System.Runtime.InteropServices;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Update.Communication
{
	/// <summary>Don't use</summary>
	[ComVisible(false), Obsolete("Use ProductUpdateRequestBuilderV4 instead")]
	public class ProductUpdateRequestBuilderV3 : ProductUpdateRequestBuilder
	{
		public ProductUpdateRequestBuilderV3()
			: base()
		{
			ValidationSchema = 3;
		}

		protected override void BuildUpdateRequestUrlCallback(QueryString url)
		{
			// Nothing
		}

		protected override bool ValidateCallback()
		{
			// Validation passes only while ValidationSchema is still 3, so changing the property
			// makes BuildUpdateRequestUrl return null.
			return (ValidationSchema == 3);
		}
	}
}
