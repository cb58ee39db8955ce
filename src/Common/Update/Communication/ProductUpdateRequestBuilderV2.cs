/*
 * Request builder for validation schema 2, which adds no parameters of its own; its checksum is
 * plain MD5 of the parameter text.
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
	public class ProductUpdateRequestBuilderV2 : ProductUpdateRequestBuilder
	{
		public ProductUpdateRequestBuilderV2()
			: base()
		{
			ValidationSchema = 2;
		}

		protected override void BuildUpdateRequestUrlCallback(QueryString url)
		{
			// Nothing
		}

		protected override bool ValidateCallback()
		{
			// Validation passes only while ValidationSchema is still 2, so changing the property
			// makes BuildUpdateRequestUrl return null.
			return (ValidationSchema == 2);
		}
	}
}
