/*
 * Culture-invariant string helpers. They cover a date-time formatter built from cached zero-padded
 * strings, a round trip between dotted version strings and a long that packs 16 bits per part, and
 * uppercase hex encoding of byte arrays. The caches are filled once in static initializers.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PellaLor.Common
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Conversion
    {
        private static readonly byte[] NibbleToHex = Encoding.ASCII.GetBytes("0123456789ABCDEF");

		/// <summary>
		/// Invariant strings for 0 to 100 inclusive, hence 101 slots.
		/// </summary>
		private static readonly string[] IntStringCache = InitializeIntStringCache();
        private static string[] InitializeIntStringCache()
        {
            string[] retValue = new string[101];
            for (int i = 0; i <= 100; i++)
            {
                retValue[i] = i.ToString(CultureInfo.InvariantCulture);
            }
            return retValue;
        }

        /// <summary>
        /// The two-digit cache covers 0 to 59, enough for month, day, hour, minute and second; the
        /// three-digit cache covers milliseconds 0 to 999.
        /// </summary>
        private static readonly string[] DateTimeTwoDigitStringCache = InitializeDateTimeStringCache(60, 2);
        private static readonly string[] DateTimeThreeDigitStringCache = InitializeDateTimeStringCache(1000, 3);
        private static string[] InitializeDateTimeStringCache(int max, int digitCount)
        {
            string[] retValue = new string[max];
            for (int i = 0; i != max; i++)
            {
                retValue[i] = i.ToString(CultureInfo.InvariantCulture).PadLeft(digitCount, '0');
            }
            return retValue;
        }

        /// <summary>
        /// Produces yyyyMMdd HH:mm:ss.fff with no separators in the date part. The year is not
        /// padded, so years below 1000 come out shorter.
        /// </summary>
        public static string ToStringWithMilliseconds(System.DateTime dt)
        {
            return dt.Year.ToString(CultureInfo.InvariantCulture) + 
                DateTimeTwoDigitStringCache[dt.Month] +
                DateTimeTwoDigitStringCache[dt.Day] + 
                " " +
                DateTimeTwoDigitStringCache[dt.Hour] + 
                ":" +
                DateTimeTwoDigitStringCache[dt.Minute] + 
                ":" +
                DateTimeTwoDigitStringCache[dt.Second] + 
                "." +
                DateTimeThreeDigitStringCache[dt.Millisecond];
        }

        public static string ConvertLongToVersionNumber(long versionNumber)
        {
            List<long> tmp_list = new List<long>(4);
            for (; versionNumber != 0; versionNumber = unchecked((long)((ulong)versionNumber >> 16)))
            {
                tmp_list.Add(versionNumber & 0xffff);
            }
            if (tmp_list.Count == 0)
            {
                return "0";
            }
            StringBuilder builder = new StringBuilder(tmp_list.Count * 3);
            for (int ii = tmp_list.Count; ii != 0; )
            {
                if (builder.Length != 0)
                {
                    builder.Append('.');
                }
                builder.Append(tmp_list[--ii]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Inverse of ConvertLongToVersionNumber: each part is masked to 16 bits, and the running
        /// total is shifted left by 16 before the next part is added, so "1.2" gives 65538. Empty
        /// parts are skipped, parts beyond four push the earliest ones out of the long, and a
        /// non-numeric part throws from Convert.ToInt64.
        /// </summary>
        public static long ConvertVersionNumberToLong(string versionNumber)
        {
            long tmp = 0;
            string[] tokens = versionNumber.Split(new[] { '.' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int idx = 0, count = tokens.Length; idx != count; idx++)
            {
                tmp += System.Convert.ToInt64(tokens[idx]) & 0xffff;
                if (idx != count - 1)
                {
                    tmp <<= 16;
                }
            }
            return tmp;
        }


        public static string ConvertToHexString(byte[] b)
        {
            return ConvertToHexString(b, b.Length);
        }

        /// <summary>
        /// Emits two uppercase hex characters per byte, high nibble first, for the first length
        /// bytes; 0xAF becomes "AF". k starts at -1 because each write pre-increments it.
        /// </summary>
        public static string ConvertToHexString(byte[] b, int length)
        {
            byte[] output = new byte[length*2];
            for (int i = 0, k = -1; i != length; i++)
            {
                output[++k] = NibbleToHex[b[i] >> 4];
                output[++k] = NibbleToHex[b[i] & 0x0f];
            }
            return Encoding.ASCII.GetString(output);
        }
    }
}
