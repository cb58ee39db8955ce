/*
 * Turns a string or byte slice into a hexadecimal checksum, using one of four hash chains picked
 * by the requested type. Plain MD5 goes to Hashing. The other types hash twice, either MD5 over
 * MD5 or MD5 over SHA-384. The lowercase variants lowercase the text invariantly before it is
 * encoded.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using PellaLor.Common;

namespace PellaLor.Common.Security
{
	[ComVisible(false)]
	public static class Checksum
	{
		/// <summary>
		/// Any type other than the four values handled below throws ArgumentException.
		/// </summary>
		public static string GenerateChecksum(string data, Encoding encoding, ChecksumTypeEnum type)
		{
			if (type == ChecksumTypeEnum.MD5)
			{
				return Hashing.MD5Hash(data, encoding);
			}

			if (type == ChecksumTypeEnum.MD5MD5LowerCase)
			{
				// Example: for "AbC" the encoded bytes of "abc" are hashed, and that 16-byte
				// digest is hashed again before hex conversion.
				HashAlgorithm hashAlgorithm = new MD5CryptoServiceProvider();
				byte[] bytes = encoding.GetBytes(data.ToLowerInvariant());
				return Conversion.ConvertToHexString(hashAlgorithm.ComputeHash(hashAlgorithm.ComputeHash(bytes)));
			}

			if (type == ChecksumTypeEnum.MD5SHA384)
			{
				return GenerateChecksum(data, encoding);
			}

			if (type == ChecksumTypeEnum.MD5SHA384LowerCase)
			{
				return GenerateChecksum(data.ToLowerInvariant(), encoding);
			}

			throw new ArgumentException("Unknown ChecksumTypeEnum");
		}

		public static string GenerateChecksum(string data, Encoding encoding)
		{
			var bytes = encoding.GetBytes(data);
			return GenerateChecksum(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// SHA-384 reduces the slice to 48 bytes, MD5 reduces those to 16, and the hex text of the
		/// 16 bytes is returned.
		/// </summary>
		public static string GenerateChecksum(byte[] data, int offset, int length)
		{
			return Conversion.ConvertToHexString(new MD5CryptoServiceProvider().ComputeHash(new SHA384Managed().ComputeHash(data, offset, length)));
		}
	}
}
