/*
 * Gathers facts about the machine and the running process: processor count, OS version and
 * edition, the default browser's executable, an installed framework label, a network name and the
 * process ID. OSInfoEx fetches the native version structure once, from ntdll's RtlGetVersion with
 * GetVersionEx as a fallback. It caches the structure in static fields and turns its major, minor,
 * product type and suite mask values into an enum, a display name and an edition string.
 * EnvironmentEx builds on those results: its static constructor classifies the OS to decide
 * loopback fast-path support, and PlatformName joins the name and edition. The browser lookup
 * reads registry command lines and reduces them to a quoted path of an executable that exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net;
using Microsoft.Win32;

namespace PellaLor.Common.Platform
{
    /// <summary>
    /// All members are static; the readonly fields are filled once by the static constructor and
    /// stay fixed for the life of the application domain.
    /// </summary>
    [ComVisible(false)]
    public static class EnvironmentEx
    {
        private static readonly int _processorCount;
        private static readonly bool _isMultiprocessor;
        private static readonly bool _supports_SIO_LOOPBACK_FAST_PATH;
        /// <summary>
        /// Cache for NetworkName; stays null until a lookup returns a non-null name.
        /// </summary>
        private static string _networkName;
        private static TriState _is64BitMachine = TriState.Unknown;

        /// <summary>
        /// Runs on first use of any EnvironmentEx member, so even GetDefaultBrowser triggers OS
        /// detection and the configuration read. An exception here surfaces as
        /// TypeInitializationException and leaves the type unusable.
        /// </summary>
        static EnvironmentEx()
        {
            _processorCount = System.Environment.ProcessorCount;
            // Any count other than 1 counts as multiprocessor: 4 gives true, 1 gives false.
            _isMultiprocessor = _processorCount != 1;
            _supports_SIO_LOOPBACK_FAST_PATH = InitializeSupports_SIO_LOOPBACK_FAST_PATH();
        }

        /// <summary>
        /// True only when the configuration switch is on and the detected OS is Windows 8, 8.1, 10,
        /// Server 2012, 2012 R2 or 2016. Older systems and an Unknown result give false, for
        /// example Windows 7 with the switch on.
        /// </summary>
        private static bool InitializeSupports_SIO_LOOPBACK_FAST_PATH()
        {
            if (Configuration.Supports_SIO_LOOPBACK_FAST_PATH)
            {
                switch (OSInfoEx.GetOperatingSystemType())
                {
                    case OperatingSystemVersionEnum.Windows8:
                    case OperatingSystemVersionEnum.Windows8_1:
                    case OperatingSystemVersionEnum.Windows2012:
                    case OperatingSystemVersionEnum.Windows2012R2:
                    case OperatingSystemVersionEnum.Windows10:
                    case OperatingSystemVersionEnum.Windows2016:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a quoted path to an existing executable, or an empty string, never null. The
        /// HTTP handler under HKEY_CLASSES_ROOT is tried first and a fixed application key under
        /// HKEY_LOCAL_MACHINE second; any exception ends in the empty string.
        /// </summary>
        public static string GetDefaultBrowser()
        {
            RegistryKey regKey = null;
            try
            {
                string fileName = string.Empty;
                object regValue = null;
                regKey = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);
                if (regKey != null)
                {
                    // A null name reads the key's default value, which holds the command line.
                    regValue = regKey.GetValue(null);
                    if (regValue != null)
                    {
                        fileName = Convert.ToString(regValue);
                        fileName = FormatBrowserPath(fileName);
                    }
                    // Closing and nulling here keeps the finally block from closing the key twice;
                    // finally only acts when an exception came between open and close.
                    regKey.Close();
                    regKey = null;
                }
                // The fallback also runs when the first key exists but its executable is not
                // found, because FormatBrowserPath then returns null.
                if (string.IsNullOrEmpty(fileName))
                {
                    regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Applications\iexplore.exe\shell\open\command", false);
                    if (regKey != null)
                    {
                        regValue = regKey.GetValue(null);
                        if (regValue != null)
                        {
                            fileName = Convert.ToString(regValue);
                            fileName = FormatBrowserPath(fileName);
                        }
                        regKey.Close();
                        regKey = null;
                    }
                }
                if (!string.IsNullOrEmpty(fileName))
                {
                    return fileName;
                }
            }
            catch { }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey = null;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reduces a registry command line to a quoted, lower-case executable path, or returns null
        /// when the input is empty or the file does not exist. Example: "C:\Apps\Web.exe" -- "%1"
        /// becomes c:\apps\web.exe -- %1 after lowercasing and quote removal. It is then cut after
        /// the last .exe to c:\apps\web.exe and returned as "c:\apps\web.exe" if that file exists.
        /// </summary>
        private static string FormatBrowserPath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                path = path.ToLowerInvariant().Replace("\"", string.Empty);
                // A string already ending in exe is kept whole; anything else is cut just after
                // the last .exe, which drops the arguments.
                if (!path.EndsWith("exe"))
                {
                    path = path.Substring(0, path.LastIndexOf(".exe", StringComparison.InvariantCulture) + 4);
                }
                if (PellaLor.Common.IO.FileHelper.FileExists(path))
                {
                    // Quotes are added back so the path survives spaces; LaunchBrowser strips them
                    // again.
                    path = '"' + path + '"';
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// Reports the bitness of the current process, not of Windows: a 32-bit process on 64-bit
        /// Windows gives false.
        /// </summary>
        public static bool Is64BitMode
        {
            get { return System.Environment.Is64BitProcess; }
        }

        public static string SolutionFrameworkVersion
        {
            get
            {
                // Fallback when the Installation key or its FrameworkVersion value is missing; the
                // registry is read again on every access.
                string retVal = "MSNET_40";

                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation");
                if (regKey != null)
                {
                    retVal = Convert.ToString(regKey.GetValue("FrameworkVersion", retVal));
                    regKey.Close();
                    regKey = null;
                }
                return retVal;
            }
        }

        public static string ProductFrameworkVersion
        {
            get
            {
                string retVal = SolutionFrameworkVersion;
                // All four MSNET codes yield the version of the runtime actually executing, not
                // the stored code. For example, MSNET_45 on runtime 4.0.30319.42000 gives
                // Microsoft .NET Framework v4.0.30319.42000. Unrecognized codes give an empty
                // string.
                switch (retVal)
                {
                    case "MSNET_11":
                    case "MSNET_20":
                    case "MSNET_40":
                    case "MSNET_45":

                        retVal = "Microsoft .NET Framework v" + System.Environment.Version.ToString();
                        break;
                    case "MONO_20":
                        retVal = "Mono Framework 2.0";
                        break;
                    default:
                        retVal = string.Empty;
                        break;
                }
                return retVal;
            }
        }

        public static string PlatformName
        {
            // Name and edition are joined by a space, for example Windows 7 Workstation for
            // version 6.1 with product type 1; for major 10 the edition part is empty.
            get { return OSInfoEx.GetOperatingSystemName() + " " + OSInfoEx.GetOperatingProductType(); }
        }

        public static string NetworkName
        {
            get
            {
                // The lookup is not locked, so concurrent first calls may each perform it. A null
                // result is not cached and is looked up again on the next read.
                return _networkName ?? (_networkName = IPConfig.GetMachineNameFromIP("127.0.0.1"));
            }
        }

        public static int ProcessorCount
        {
            get { return _processorCount; }
        }

        public static bool IsMultiProcessor
        {
            get { return _isMultiprocessor; }
        }

        public static int ProcessID
        {
            get
            {
                // A fresh Process object is created and disposed on every read; the ID itself is
                // not cached.
                using (System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess())
                {
                    return currentProcess.Id;
                }
            }
        }
    }

    /// <summary>
    /// Static helpers over one cached OSVERSIONINFOEX: the first read of OSVersionInfo fills it,
    /// and the public methods then check _osInfoGenerated before trusting its fields.
    /// </summary>
    [ComVisible(false)]
    public sealed class OSInfoEx
    {
        /// <summary>
        /// Resolved from ntdll on first use; if resolution yields null, it is tried again on the
        /// next uncached read.
        /// </summary>
        private static RtlGetVersionDelegate _rtlGetVersionFunc = null;

        /// <summary>
        /// Fallback source of version data; the code counts only a return of 1 as success.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetVersionExW", CharSet = CharSet.Unicode)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern int GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        private static OSVERSIONINFOEX _osVersionInfo = new OSVERSIONINFOEX();
        /// <summary>
        /// Becomes true only after a native call succeeds; while it is false, every read of
        /// OSVersionInfo retries both calls.
        /// </summary>
        private static bool _osInfoGenerated = false;

        /// <summary>
        /// The layout must match the native Unicode OSVERSIONINFOEX field for field, including the
        /// 128-character inline service pack string; reordering or retyping fields breaks the
        /// marshalled call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        [ComVisible(false)]
        public struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            /// <summary>
            /// The code treats 1 as a workstation and any other value as a server.
            /// </summary>
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Returns a copy of the cached structure, so callers cannot alter the cache. RtlGetVersion
        /// is tried first because GetVersionEx's answer on newer Windows can depend on the
        /// application's compatibility manifest. The cache is not locked, so concurrent first reads
        /// may each call the native functions.
        /// </summary>
        private static OSVERSIONINFOEX OSVersionInfo
        {
            get
            {
                if (!_osInfoGenerated)
                {
                    // The size field must hold the marshalled structure size before either native
                    // call reads the buffer.
                    _osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
                    try
                    {
                        if (_rtlGetVersionFunc == null)
                        {
                            _rtlGetVersionFunc = PellaLor.Common.Interop.Win32.Win32Kernel.GetProcedureDelegate<RtlGetVersionDelegate>("ntdll.dll", "RtlGetVersion");
                        }
                        if (_rtlGetVersionFunc != null)
                        {
                            // RtlGetVersion returns 0 (STATUS_SUCCESS) on success; any other
                            // status leaves the flag false and triggers the fallback.
                            _osInfoGenerated = _rtlGetVersionFunc(ref _osVersionInfo) == 0;
                        }
                    }
                    catch
                    { }
                    if (!_osInfoGenerated)
                    {
                        try { _osInfoGenerated = (GetVersionEx(ref _osVersionInfo) == 1); } catch { }
                    }
                }
                return _osVersionInfo;
            }
        }
        
        [ComVisible(false)]
        private delegate int RtlGetVersionDelegate(ref OSVERSIONINFOEX osVersionInfo);


        /// <summary>
        /// Returns whether the data came from a successful native call; when it returns false, the
        /// version fields in the out structure are not to be relied on.
        /// </summary>
        public static bool GetOSVersionInfo(out OSVERSIONINFOEX osVersionInfo)
        {
            osVersionInfo = OSVersionInfo;
            return _osInfoGenerated;
        }

        /// <summary>
        /// Classifies the version by major number, then by minor number and product type: 6.1 with
        /// product type 1 gives Windows7, while 6.1 with any other type gives Windows2008R2. Majors
        /// other than 4, 5, 6 and 10, and a failed version read, give Unknown.
        /// </summary>
        public static OperatingSystemVersionEnum GetOperatingSystemType()
        {
            OSVERSIONINFOEX osVersionInfo = OSVersionInfo;
            if (_osInfoGenerated)
            {
                // Major 4: minor 0 gives Windows95, 10 gives Windows98, 90 gives WindowsME, and
                // any other minor is NT, split by product type.
                if (osVersionInfo.dwMajorVersion == 4)
                {
                    int dwMinorVersion = osVersionInfo.dwMinorVersion;
                    if (dwMinorVersion != 0)
                    {
                        if (dwMinorVersion != 10)
                        {
                            if (dwMinorVersion == 90)
                            {
                                return OperatingSystemVersionEnum.WindowsME;
                            }
                            if (osVersionInfo.wProductType != 1)
                            {
                                return OperatingSystemVersionEnum.WindowsNT_Server;
                            }
                            return OperatingSystemVersionEnum.WindowsNT_Workstation;
                        }
                        return OperatingSystemVersionEnum.Windows98;
                    }
                    return OperatingSystemVersionEnum.Windows95;
                }
                if (osVersionInfo.dwMajorVersion == 5)
                {
                    int dwMinorVersion = osVersionInfo.dwMinorVersion;
                    // Major 5 minors above 2 match no branch and end as Unknown; minor 2 with
                    // product type 1 maps to WindowsXP.
                    if (dwMinorVersion == 0)
                    {
                        if (osVersionInfo.wProductType != 1)
                        {
                            return OperatingSystemVersionEnum.Windows2000_Server;
                        }
                        return OperatingSystemVersionEnum.Windows2000_Workstation;
                    }
                    else if (dwMinorVersion == 1)
                    {
                        return OperatingSystemVersionEnum.WindowsXP;
                    }
                    else if (dwMinorVersion == 2)
                    {
                        if (osVersionInfo.wProductType != 1)
                        {
                            return OperatingSystemVersionEnum.Windows2003;
                        }
                        return OperatingSystemVersionEnum.WindowsXP;
                    }
                }
                else if (osVersionInfo.dwMajorVersion == 6)
                {
                    // Workstation minors 0 to 3 map to Vista, 7, 8 and 8.1, and 4 or higher map to
                    // Windows10. Server minors 0 to 3 map to 2008, 2008 R2, 2012 and 2012 R2, and
                    // higher ones stay at 2012 R2.
                    if (osVersionInfo.wProductType == 1)
                    {
                        int dwMinorVersion = osVersionInfo.dwMinorVersion;
                        if (dwMinorVersion == 0)
                        {
                            return OperatingSystemVersionEnum.WindowsVista;
                        }
                        else if (dwMinorVersion == 1)
                        {
                            return OperatingSystemVersionEnum.Windows7;
                        }
                        else if (dwMinorVersion == 2)
                        {
                            return OperatingSystemVersionEnum.Windows8;
                        }
                        else if (dwMinorVersion == 3)
                        {
                            return OperatingSystemVersionEnum.Windows8_1;
                        }
                        else if (dwMinorVersion == 4)
                        {
                            return OperatingSystemVersionEnum.Windows10;
                        }
                        return OperatingSystemVersionEnum.Windows10;
                    }
                    switch (osVersionInfo.dwMinorVersion)
                    {
                        case 0:
                            return OperatingSystemVersionEnum.Windows2008;
                        case 1:
                            return OperatingSystemVersionEnum.Windows2008R2;
                        case 2:
                            return OperatingSystemVersionEnum.Windows2012;
                        case 3:
                            return OperatingSystemVersionEnum.Windows2012R2;
                        default:
                            return OperatingSystemVersionEnum.Windows2012R2;
                    }
                }
                else if (osVersionInfo.dwMajorVersion == 10)
                {
                    // For major 10 the minor version does not change the result: a workstation
                    // gives Windows10, any other product type gives Windows2016.
                    if (osVersionInfo.wProductType == 1)
                    {
                        switch (osVersionInfo.dwMinorVersion)
                        {
                            case 0:
                                return OperatingSystemVersionEnum.Windows10;
                        }
                        return OperatingSystemVersionEnum.Windows10;
                    }
                    switch (osVersionInfo.dwMinorVersion)
                    {
                        case 0:
                            return OperatingSystemVersionEnum.Windows2016;
                    }
                    return OperatingSystemVersionEnum.Windows2016;
                }
            }
            return OperatingSystemVersionEnum.Unknown;
        }

        /// <summary>
        /// Unknown, Windows95, Windows98 and WindowsME have no case here and give an empty string.
        /// </summary>
        public static string GetOperatingSystemName()
        {
            switch (GetOperatingSystemType())
            {
                case OperatingSystemVersionEnum.WindowsNT_Workstation:
                case OperatingSystemVersionEnum.WindowsNT_Server:
                    return "Windows NT";
                case OperatingSystemVersionEnum.Windows2000_Workstation:
                case OperatingSystemVersionEnum.Windows2000_Server:
                    return "Windows 2000";
                case OperatingSystemVersionEnum.WindowsXP:
                    return "Windows XP";
                case OperatingSystemVersionEnum.Windows2003:
                    return "Windows 2003";
                case OperatingSystemVersionEnum.WindowsVista:
                    return "Windows Vista";
                case OperatingSystemVersionEnum.Windows2008:
                    return "Windows 2008";
                case OperatingSystemVersionEnum.Windows7:
                    return "Windows 7";
                case OperatingSystemVersionEnum.Windows2008R2:
                    return "Windows 2008 R2";
                case OperatingSystemVersionEnum.Windows8:
                    return "Windows 8";
                case OperatingSystemVersionEnum.Windows8_1:
                    return "Windows 8.1";
                case OperatingSystemVersionEnum.Windows2012:
                    return "Windows 2012";
                case OperatingSystemVersionEnum.Windows10:
                    return "Windows 10";
                case OperatingSystemVersionEnum.Windows2012R2:
                    return "Windows 2012 R2";
                case OperatingSystemVersionEnum.Windows2016:
                    return "Windows 2016";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Derives the edition text from the raw major, minor, product type and suite mask rather
        /// than from GetOperatingSystemType. Within each group the suite bits are tested in order
        /// and the first match wins. Majors other than 4, 5 and 6, major 5 servers with minor 1,
        /// and failed reads give an empty string.
        /// </summary>
        public static string GetOperatingProductType()
        {
            OSVERSIONINFOEX osVersionInfo = OSVersionInfo;
            if (_osInfoGenerated)
            {
                if (osVersionInfo.dwMajorVersion == 4)
                {
                    if (osVersionInfo.wProductType != 1)
                    {
                        return "Server";
                    }
                    return "Workstation";
                }
                if (osVersionInfo.dwMajorVersion == 5)
                {
                    if (osVersionInfo.wProductType == 1)
                    {
                        // For any major 5 workstation, bit 512 set gives Home Edition and bit 512
                        // clear gives Professional.
                        if ((osVersionInfo.wSuiteMask & 512) != 512)
                        {
                            return "Professional";
                        }
                        return "Home Edition";
                    }
                    else
                    {
                        int dwMinorVersion = osVersionInfo.dwMinorVersion;
                        if (dwMinorVersion == 0)
                        {
                            if ((osVersionInfo.wSuiteMask & 128) == 128)
                            {
                                return "Datacenter Server";
                            }
                            if ((osVersionInfo.wSuiteMask & 2) == 2)
                            {
                                return "Advanced Server";
                            }
                            return "Server";
                        }
                        else if (dwMinorVersion == 2)
                        {
                            // Example: a mask of 130 has bits 128 and 2 and returns Datacenter
                            // Edition, because 128 is tested first; a mask of 33 has bits 1 and 32
                            // and returns Small business.
                            if ((osVersionInfo.wSuiteMask & 128) == 128)
                            {
                                return "Datacenter Edition";
                            }
                            if ((osVersionInfo.wSuiteMask & 2) == 2)
                            {
                                return "Enterprise Edition";
                            }
                            if ((osVersionInfo.wSuiteMask & 1024) == 1024)
                            {
                                return "Web Edition";
                            }
                            if ((osVersionInfo.wSuiteMask & 1) == 1 && (osVersionInfo.wSuiteMask & 32) == 32)
                            {
                                return "Small business";
                            }
                            return "Standard Edition";
                        }
                    }
                }
                else
                {
                    if (osVersionInfo.dwMajorVersion == 6)
                    {
                        // Major 6 workstations all report Workstation; servers test bit 32768,
                        // then bit 1, before falling back to Server.
                        if (osVersionInfo.wProductType == 1)
                        {
                            return "Workstation";
                        }
                        if ((osVersionInfo.wSuiteMask & 32768) == 32768)
                        {
                            return "Home Server";
                        }
                        if ((osVersionInfo.wSuiteMask & 1) == 1)
                        {
                            return "Small business";
                        }
                        return "Server";
                    }
                }
            }
            return string.Empty;
        }
    }
}
