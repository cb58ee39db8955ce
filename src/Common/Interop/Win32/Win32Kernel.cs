using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace PellaLor.Common.Interop.Win32
{
    /// <summary>
    ///     Win32 Kernel functions defined in kernel32.dll
    ///     http://pinvoke.net
    /// </summary>
    [ComVisible(false)]
    public static class Win32Kernel
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern SafeFileHandle CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        // CreateFile creation dispositions
        internal const uint CREATE_NEW = 1;
        internal const uint CREATE_ALWAYS = 2;
        internal const uint OPEN_EXISTING = 3;
        internal const uint OPEN_ALWAYS = 4;
        internal const uint TRUNCATE_EXISTING = 5;

        // CreateFile desired access
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;

        // CreateFile share modes
        internal const uint FILE_SHARE_READ = 0x00000001;
        internal const uint FILE_SHARE_WRITE = 0x00000002;
        internal const uint FILE_SHARE_DELETE = 0x00000004;


        [DllImport("kernel32.dll", EntryPoint = "DeleteFileW", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int DeleteFile([MarshalAs(UnmanagedType.LPWStr)] string filename);

        #region Private functions


        /// <summary>
        /// Resolved once when the type loads; null if kernel32 does not export the function.
        /// </summary>
        private static readonly IsWow64ProcessDelegate _isWow64ProcessDelegate = GetProcedureDelegate<IsWow64ProcessDelegate>("kernel32.dll","IsWow64Process");

        /// <summary>
        /// Tried in order: the first entry that resolves wins, and the field stays null when
        /// neither does.
        /// </summary>
        private static readonly EmptyWorkingSetDelegate _emptyWorkingSetDelegate =
            GetProcedureDelegate<EmptyWorkingSetDelegate>(new[]
                                                              {new ProcedureInfo("psapi.dll", "EmptyWorkingSet"),
                                                               new ProcedureInfo("kernel32.dll", "EmptyWorkingSet")});

        private static TDELEGATE GetProcedureDelegate<TDELEGATE>(ProcedureInfo[] procedureInfoList)
            where TDELEGATE : class
        {
            TDELEGATE procedureDelegate = null;

            // Stops at the first non-null delegate; an empty list returns null.
            for (int i = 0; (i != procedureInfoList.Length) && (procedureDelegate == null); i++)
            {
                procedureDelegate = GetProcedureDelegate<TDELEGATE>(procedureInfoList[i]);
            }

            return procedureDelegate;
        }

        private static TDELEGATE GetProcedureDelegate<TDELEGATE>(ProcedureInfo procedureInfo)
            where TDELEGATE : class 
        {
            return GetProcedureDelegate<TDELEGATE>(procedureInfo.DllName, procedureInfo.ProcedureName);
        }

        /// <summary>
        /// GetModuleHandleW only finds modules already loaded in the process and never loads one,
        /// so a missing dll or missing export returns null rather than throwing.
        /// </summary>
        public static TDELEGATE GetProcedureDelegate<TDELEGATE>(string dll, string procedureName) where TDELEGATE : class
        {
            IntPtr moduleHandle = GetModuleHandleW(dll);
            if (moduleHandle != IntPtr.Zero)
            {
                IntPtr procedureHandle = GetProcAddress(moduleHandle, procedureName);
                if (procedureHandle != IntPtr.Zero)
                {
                    // The pointer is bound to TDELEGATE's signature; a TDELEGATE that is not a
                    // delegate type makes GetDelegateForFunctionPointer throw.
                    return
                        Marshal.GetDelegateForFunctionPointer(procedureHandle,
                                                              typeof (TDELEGATE)) as TDELEGATE;
                }
            }
            return default(TDELEGATE);
        }

        #region Nested type: EmptyWorkingSetDelegate

        [ComVisible(false)]
        private delegate int EmptyWorkingSetDelegate([In] IntPtr hProcess);

        #endregion

        #region Nested type: IsWow64ProcessDelegate

        [ComVisible(false)]
        private delegate int IsWow64ProcessDelegate([In] IntPtr handle, out bool wow64Process);

        #endregion


        /// <summary>
        /// Export names are ANSI, so GetProcAddress takes an LPStr and has no W variant.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(
            [In] IntPtr hModule,
            [In][MarshalAs(UnmanagedType.LPStr)] string procName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, ThrowOnUnmappableChar = true)]
        private static extern IntPtr GetModuleHandleW([In][MarshalAs(UnmanagedType.LPWStr)] string moduleName);

        #region Nested type: ProcedureInfo

        [ComVisible(false)]
        private struct ProcedureInfo
        {
            internal readonly string DllName;

            internal readonly string ProcedureName;

            internal ProcedureInfo(string dllName, string procedureName)
            {
                DllName = dllName;
                ProcedureName = procedureName;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Compares count bytes in the buffers that b1 and b2 point to, to determine their relationship.
        /// </summary>
        /// <param name="b1">First buffer to check.</param>
        /// <param name="b2">Second buffer to check.</param>
        /// <param name="count">Number of bytes to check.</param>
        /// <returns>
        /// When the return value is:
        ///  * Less than 0, it indicates that the byte at offset i in buffer b1 is less than the corresponding byte at offset i in buffer b2.
        ///  * 0, indicates that all count bytes at offset i in buffer b1 are equal to the corresponding byte at offset i in buffer b2.
        ///  * Greater than 0, indicates that the byte at offset i in buffer b1 is greater than the corresponding byte at offset i in buffer b2.
        /// </returns>
        [DllImport("msvcrt.dll",CallingConvention=CallingConvention.Cdecl,ExactSpelling=true )]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int memcmp(
            [In]byte* b1,
            [In]byte* b2,
            [In]UIntPtr count);
    }
}
