/*
 * Exposes the fixed module GUIDs for the language filter and the sender filter, parsing a new Guid
 * from a constant string on each access.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Policy.Filter
{
    [ComVisible(false)]
    public static class FilterCommonConfiguration
    {
        public static Guid LANGUAGEFILTER_MODULE_GUID
        {
            get
            {
                return new Guid("{C3F1998C-982F-40ca-8B31-3EC3289939C4}");
            }
        }

        public static Guid SENDERFILTER_MODULE_GUID
        {
            get
            {
                return new Guid("{4881EB23-2C55-44f8-AE1D-40BFE93693E1}");
            }
        }
    }
}
