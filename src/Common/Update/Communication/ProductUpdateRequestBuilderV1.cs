/*
 * Request builder for validation schema 1, which adds no parameters of its own; its checksum is
 * MD5 over SHA-384 of the parameter text.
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
	public class ProductUpdateRequestBuilderV1 : ProductUpdateRequestBuilder
	{
		public ProductUpdateRequestBuilderV1()
			: base()
		{
			ValidationSchema = 1;
		}

		protected override void BuildUpdateRequestUrlCallback(QueryString url)
		{
			// Nothing
		}

		protected override bool ValidateCallback()
		{
			// Validation passes only while ValidationSchema is still 1, so changing the property
			// makes BuildUpdateRequestUrl return null.
			return (ValidationSchema == 1);
		}
	}
}
