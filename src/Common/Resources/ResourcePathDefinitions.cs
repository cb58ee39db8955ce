/*
 * Turns an LCID into a flag image file name of the form "<two-letter region code>.gif", in lower
 * case. Two LCIDs map to fixed codes and all others go through RegionInfo. Null is returned when
 * no region can be found.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Resources
{
    [ComVisible(false)]
    public static class ResourcePathDefinitions
    {
        public static string GetFlagResource(int lcid)
        {
            string isoCode = null;
            switch (lcid)
            {
                case 0x851:
                    isoCode = "bt";
                    break;
                case 0x850:
                    isoCode = "mn";
                    break;
                default:
                    // RegionInfo throws for LCIDs it cannot map to a region, such as neutral
                    // cultures. isoCode then stays null, so the method returns null instead of a
                    // file name.
                    try
                    {
                        RegionInfo regionInfo = new RegionInfo(lcid);
                        isoCode = regionInfo.TwoLetterISORegionName.ToLowerInvariant();
                    }
                    catch (Exception)
                    {
                    }

                    break;
            }

            return isoCode != null
                ? isoCode + ".gif"
                : null;
        }
    }
}
