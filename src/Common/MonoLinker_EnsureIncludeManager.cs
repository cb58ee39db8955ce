using System;
using System.Runtime.InteropServices;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common {
    /// <summary>
    /// Referencing a type through this keeps it from being linked away when only serialization uses
    /// it.
    /// </summary>
    [ComVisible(false)]
    public static class MonoLinker_EnsureIncludeManager {
        /// <summary>
        /// Method to ensure that the this method won't be linked if it is not normally used.
        /// It could be that it is used through serialization or something else
        /// </summary>
        public static void EnsureClassInclusion(object x){
            // Null is ignored, and anything IDisposable is disposed, so pass only objects that are
            // no longer needed.
            if(x != null){
                if(x is IDisposable){
                    (x as IDisposable).Dispose();
                }
            }
        }
    }
}
