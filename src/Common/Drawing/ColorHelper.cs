/*
 * Turns an RGB hex string of three or six digits into an opaque Color. A leading '#' is not
 * accepted and raises ArgumentException.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Drawing
{
    [ComVisible(false)]
    public sealed class ColorHelper
    {
        public static Color FromHex(string hex)
        {
            switch (hex.Length)
            {
                // Each digit is doubled: "f0a" becomes "ff", "00", "aa", which gives 255, 0, 170.
                case 3:
                    string hexReplace1 = hex.Substring(0, 1);
                    string hexReplace2 = hex.Substring(1, 1);
                    string hexReplace3 = hex.Substring(2, 1);
                    return Color.FromArgb(Convert.ToInt32(hexReplace1 + hexReplace1, 16),
                                          Convert.ToInt32(hexReplace2 + hexReplace2, 16),
                                          Convert.ToInt32(hexReplace3 + hexReplace3, 16));
                case 6:
                    // "ff8000" gives 255, 128, 0. Non-hex characters make Convert.ToInt32 throw
                    // FormatException.
                    return Color.FromArgb(Convert.ToInt32(hex.Substring(0, 2), 16),
                                          Convert.ToInt32(hex.Substring(2, 2), 16),
                                          Convert.ToInt32(hex.Substring(4, 2), 16));
                default:
                    throw new ArgumentException("Invalid color RGB hex", "hex");
            }
        }
    }
}
