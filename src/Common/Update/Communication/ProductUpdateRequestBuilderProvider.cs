/*
 * Maps a product schema number to its request builder and computes the checksum that builders
 * append to their URL. The checksum joins the URL-decoded name and value of each query parameter
 * except Chk, in URL order. It then hashes that text with the method chosen by the validation
 * schema.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Update.Communication
{
	[ComVisible(false)]
	public static class ProductUpdateRequestBuilderProvider
	{
		public static ProductUpdateRequestBuilder Create(int updateProductSchema)
		{
			switch(updateProductSchema)
			{
#pragma warning disable 612, 618
				// Schemas outside 1 to 4 give null.
				case 1: return new ProductUpdateRequestBuilderV1();
				case 2: return new ProductUpdateRequestBuilderV2();
				case 3: return new ProductUpdateRequestBuilderV3();
#pragma warning restore 
				case 4: return new ProductUpdateRequestBuilderV4();
			}

			return null;
		}

		internal static string GenerateChecksum(string url, int validationSchema)
		{
			string result = null;
			var checksumData = new StringBuilder(2048);

			int startOfQueryString = url.IndexOf('?');
			// A URL with no '?', or with '?' as its last character, gives a null checksum.
			if (startOfQueryString != -1 && startOfQueryString+1 != url.Length)
			{
				string queryString = url.Substring(startOfQueryString+1);
				string[] tokens;

				foreach (string parameter in queryString.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
				{
					// Parameters without exactly one '=' are left out, for example "A=1=2" or a
					// bare "Flag".
					tokens = parameter.Split('=');
					if (tokens.Length == 2 && !Functions.StringCompareIgnoreCase(tokens[0], "Chk"))
					{
						// Example: "?Lsn=7&ProductName=Mail&Chk=ab" gives the text
						// "Lsn7ProductNameMail" before hashing.
						checksumData.Append(Functions.UrlDecode(tokens[0]));
						checksumData.Append(Functions.UrlDecode(tokens[1]));
					}
				}

				// Schema 4 uses double MD5 and schema 3 uses MD5 over SHA-384, both on lowercased
				// text; schema 2 is plain MD5, schema 1 is MD5 over SHA-384 without lowercasing,
				// and any other schema returns null.
				if (validationSchema == 4)
				{
					result = Security.Checksum.GenerateChecksum(checksumData.ToString(), Encoding.UTF8, Security.ChecksumTypeEnum.MD5MD5LowerCase);
				}
				else if (validationSchema == 3)
				{
					result = Security.Checksum.GenerateChecksum(checksumData.ToString(), Encoding.UTF8, Security.ChecksumTypeEnum.MD5SHA384LowerCase);
				}
				else if (validationSchema == 2)
				{
					result = Security.Checksum.GenerateChecksum(checksumData.ToString(), Encoding.UTF8, Security.ChecksumTypeEnum.MD5);
				}
				else if (validationSchema == 1)
				{
					result = Security.Checksum.GenerateChecksum(checksumData.ToString(), Encoding.UTF8, Security.ChecksumTypeEnum.MD5SHA384);
				}
			}
			
			return result;
		}
	}
}
