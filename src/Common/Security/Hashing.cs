/*
 * Computes MD5 digests of a string, a byte slice or a stream and returns them as hexadecimal text
 * through Conversion.ConvertToHexString. Each public method creates its own MD5 provider in a
 * using block, so the provider is disposed when the call returns. Each one then hands the provider
 * to a private HashData overload. The string overload encodes the text to bytes and reuses the
 * slice overload.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace PellaLor.Common.Security
{
	[ComVisible(false)]
	public static class Hashing
	{
		public static string MD5Hash(string data, Encoding encoding)
		{
			using (HashAlgorithm md5CryptoServiceProvider = new MD5CryptoServiceProvider())
			{
				return HashData(data, encoding, md5CryptoServiceProvider);
			}
		}

		public static string MD5Hash(byte[] data, int offset, int length)
		{
			using (HashAlgorithm md5CryptoServiceProvider = new MD5CryptoServiceProvider())
			{
				return HashData(data, offset, length, md5CryptoServiceProvider);
			}
		}

		public static string MD5Hash(Stream stream)
		{
			using (HashAlgorithm md5CryptoServiceProvider = new MD5CryptoServiceProvider())
			{
				return HashData(stream, md5CryptoServiceProvider);
			}
		}

		private static string HashData(string data, Encoding encoding, HashAlgorithm algorithm)
		{
			var bytes = encoding.GetBytes(data);
			return HashData(bytes, 0, bytes.Length, algorithm);
		}

		/// <summary>
		/// ComputeHash reads the stream from its current position to its end, so the caller decides
		/// where hashing starts.
		/// </summary>
		private static string HashData(Stream stream, HashAlgorithm algorithm)
		{
			return Conversion.ConvertToHexString(algorithm.ComputeHash(stream));
		}

		private static string HashData(byte[] data, int offset, int count, HashAlgorithm algorithm)
		{
			return Conversion.ConvertToHexString(algorithm.ComputeHash(data, offset, count));
		}
	}
}
