// Stand-in for Redemption's RedemptionLoader (which loads the Redemption DLL from a folder and creates its objects
// without COM registration; no Redemption here): creates the Redemption stand-ins, which are views over the
// in-memory mail store.
using System.IO;

namespace PellaLor.Exchange.Platform.Exchange.Client.Redemption {
    public static class RedemptionLoader {
        /// <summary>Where the 32-bit DLL would be loaded from.</summary>
        public static string DllLocation32Bit { get; set; }

        /// <summary>Where the 64-bit DLL would be loaded from.</summary>
        public static string DllLocation64Bit { get; set; }

        /// <summary>Sets both DLL locations to the folder.</summary>
        public static void SetRedemptionDllPath(string path) {
            DllLocation32Bit = Path.Combine(path, "Redemption.dll");
            DllLocation64Bit = Path.Combine(path, "Redemption64.dll");
        }

        public static RDOSession new_RDOSession() {
            return new RDOSession();
        }

        public static SafeMailItem new_SafeMailItem() {
            return new SafeMailItem();
        }

        public static SafePostItem new_SafePostItem() {
            return new SafePostItem();
        }

        public static MAPIUtils new_MAPIUtils() {
            return new MAPIUtils();
        }

        public static MAPIFolder new_MAPIFolder() {
            return new MAPIFolder();
        }
    }
}
