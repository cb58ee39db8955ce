namespace PellaLor.Common.IO {
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using PellaLor.Common.Interop.Win32;
    using System.Text;
    using System.Diagnostics;
    using Microsoft.Win32.SafeHandles;

    using static System.String;

    /// <summary>
    /// Helper class for file system IO operations.
    /// </summary>
    [ComVisible(false)]
    public static class FileHelper {
        /// <summary>
        /// Creates <see cref="FileStream"/> object.
        /// </summary>
        /// <param name="path">Destination file path.</param>
        /// <param name="mode">File open mode.</param>
        /// <param name="access">Requested access.</param>
        /// <param name="share">Requested share rights.</param>
        /// <returns>Created <see cref="FileStream"/> object.</returns>
        public static FileStream CreateFileStream(string path, FileMode mode, FileAccess access, FileShare share) => FileHelper.CreateFileStream(path, mode, access, share, 131072);

        /// <summary>
        /// Creates <see cref="FileStream"/> object.
        /// </summary>
        /// <param name="path">Destination file path.</param>
        /// <param name="mode">File open mode.</param>
        /// <param name="access">Requested access.</param>
        /// <param name="share">Requested share rights.</param>
        /// <param name="bufferSize">File stream buffer size.</param>
        /// <returns>Created <see cref="FileStream"/> object.</returns>
        public static FileStream CreateFileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize) {
            // The native path is taken only for a non-empty path on Windows. A null or empty path
            // goes to the FileStream constructor, which throws there instead of passing an empty
            // name to CreateFile; elsewhere (Mono on Unix) kernel32 is not there, so the managed
            // FileStream opens the file.
            if (!IsNullOrEmpty(path) && Environment.OSVersion.Platform == PlatformID.Win32NT) {
                var creationDispositionUnmanaged = 0u;
                // Append maps to OPEN_ALWAYS because CreateFile has no append mode; the seek after
                // opening supplies it.
                switch (mode) {
                    case FileMode.Open:
                        creationDispositionUnmanaged = Win32Kernel.OPEN_EXISTING;
                        break;
                    case FileMode.OpenOrCreate:
                        creationDispositionUnmanaged = Win32Kernel.OPEN_ALWAYS;
                        break;
                    case FileMode.Append:
                        creationDispositionUnmanaged = Win32Kernel.OPEN_ALWAYS;
                        break;
                    case FileMode.Create:
                        creationDispositionUnmanaged = Win32Kernel.CREATE_ALWAYS;
                        break;
                    case FileMode.CreateNew:
                        creationDispositionUnmanaged = Win32Kernel.CREATE_NEW;
                        break;
                    case FileMode.Truncate:
                        creationDispositionUnmanaged = Win32Kernel.TRUNCATE_EXISTING;
                        break;
                }

                var accessUnmanaged = 0u;
                // Only the three defined access values map; any other value leaves zero, which
                // asks CreateFile for no read or write rights.
                switch (access) {
                    case FileAccess.Read:
                        accessUnmanaged = Win32Kernel.GENERIC_READ;
                        break;
                    case FileAccess.Write:
                        accessUnmanaged = Win32Kernel.GENERIC_WRITE;
                        break;
                    case FileAccess.ReadWrite:
                        accessUnmanaged = Win32Kernel.GENERIC_READ | Win32Kernel.GENERIC_WRITE;
                        break;
                }

                var shareUnmanaged = 0u;
                // Only exact single values map. Combined flags such as Read | Delete, or
                // Inheritable, match no case and leave zero, which opens the file with no sharing
                // at all.
                switch (share) {
                    case FileShare.Delete:
                        shareUnmanaged = Win32Kernel.FILE_SHARE_DELETE;
                        break;
                    case FileShare.Read:
                        shareUnmanaged = Win32Kernel.FILE_SHARE_READ;
                        break;
                    case FileShare.Write:
                        shareUnmanaged = Win32Kernel.FILE_SHARE_WRITE;
                        break;
                    case FileShare.ReadWrite:
                        shareUnmanaged = Win32Kernel.FILE_SHARE_READ | Win32Kernel.FILE_SHARE_WRITE;
                        break;
                }

                // Flags and attributes are zero, so the file gets no special attributes or flags
                // from this call.
                var handle = Win32Kernel.CreateFile(path, accessUnmanaged, shareUnmanaged, IntPtr.Zero, creationDispositionUnmanaged, 0, IntPtr.Zero);
                if (handle.IsInvalid) {
                    // The last Win32 error is converted to a failure HRESULT, so ThrowExceptionForHR
                    // throws and the invalid handle never reaches the FileStream constructor.
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                }

                // The FileStream takes ownership of the handle and closes it when disposed.
                var fileStream = new FileStream(handle, access, bufferSize);
                if (mode == FileMode.Append) {
                    // Append is emulated by seeking to the end once; later writes then go past the
                    // existing content.
                    fileStream.Seek(0, SeekOrigin.End);
                }

                return fileStream;
            }

            // fallback to managed implementation
            return new FileStream(path, mode, access, share, bufferSize);
        }

        /// <summary>
        /// Safely deletes file.
        /// </summary>
        /// <param name="path">Path to file to delete.</param>
        public static void FileDelete(string path) {
            try {
                // DeleteFile returns nonzero on success, so the managed fallback runs only when
                // the native call fails or throws.
                if (Win32Kernel.DeleteFile(path) != 0) {
                    return;
                }
            } catch {
                // attempts to delete may fail for various reasons: lock, directory does not exist, file does not exist
                // so we must suppress exceptions here and attempt the fallback.
            }

            // Runs even when the native call reported failure without throwing, giving the managed
            // call a second chance on the same path.
            try {
                // fallback to managed implementation
                System.IO.File.Delete(path);
            } catch {
                // attempts to delete may fail for various reasons: lock, directory does not exist, file does not exist
                // so we must suppress exceptions here
            }
        }

        /// <summary>
        /// Determine whether file exists.
        /// </summary>
        /// <param name="path">File to examine.</param>
        /// <returns>True if target file exists, false otherwise.</returns>
        public static bool FileExists(string path) {
            var pathValid = !IsNullOrEmpty(path);
            if (pathValid) {
                try {
                    // File.Exists already returns false on most bad input; the catch covers what
                    // it may still throw, so this method never throws.
                    pathValid = System.IO.File.Exists(path);
                } catch (Exception) {
                    pathValid = false;
                }
            }

            return pathValid;
        }

        /// <summary>
        /// Loads file as string with given encoding.
        /// </summary>
        /// <param name="path">File to load.</param>
        /// <param name="data">Loaded data.</param>
        /// <param name="deobscurificate">Should data be deobfuscated?</param>
        /// <param name="encoder">Encoding with which file should be loaded.</param>
        /// <returns>True if file was successfully loaded, false otherwise.</returns>
        public static bool FileLoad(string path, out string data, bool deobscurificate, Encoding encoder) {
            data = null;
            byte[] buffer = null;
            var rc = FileLoad(path, out buffer, deobscurificate);
            // The buffer is decoded only on success; on failure data stays null and the encoder is
            // not touched.
            if (rc) data = encoder.GetString(buffer);

            return rc;
        }

        /// <summary>
        /// Loads file as byte array.
        /// </summary>
        /// <param name="path">File to load.</param>
        /// <param name="data">Loaded data.</param>
        /// <param name="deobscurificate">Should data be deobfuscated?</param>
        /// <returns>True if file was successfully loaded, false otherwise.</returns>
        public static bool FileLoad(string path, out byte[] data, bool deobscurificate) {
            FileStream stream = null;
            try {
                var fileInfo = new FileInfo(path);
                if (fileInfo.Exists) {
                    // Convert.ToInt32 throws OverflowException for files of 2 GB or more; the
                    // catch below turns that into a false return.
                    var fileLength = Convert.ToInt32(fileInfo.Length);

                    // An empty file counts as a failure: the method returns false with data null,
                    // the same as a missing file.
                    if (fileLength != 0) {
                        // initialization
                        var bufferSize = Math.Min(128 * 1024, fileLength);

                        // file opening
                        stream = FileHelper.CreateFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize);

                        // reading
                        data = new byte[fileLength];

                        // file content reading
                        Functions.EnsureRead(stream, data, 0, fileLength);

                        if (deobscurificate) {
                            Obfuscator.DeObfuscate(data, 0, fileLength);
                        }

                        return true;
                    }
                }
            } catch (Exception) {
                // something went wrong
            } finally {
                // Runs on both success and failure, so the early return true still closes the
                // stream.
                if (stream != null) {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
            }

            // Reached for a missing file, an empty file, or any exception; a partly filled buffer
            // from a failed read is dropped here.
            data = null;

            // file does not exist or is empty
            return false;
        }

        /// <summary>
        /// Saves string to file with given encoding.
        /// </summary>
        /// <param name="path">File to save into.</param>
        /// <param name="data">String to save.</param>
        /// <param name="obfuscate">Should data be obfuscated before saving?</param>
        /// <param name="encoding">Encoding with which saving should be performed.</param>
        /// <returns>True if operation entirely succeedeed, false if error occured.</returns>
        public static bool FileSave(string path, string data, bool obfuscate, Encoding encoding) => FileHelper.FileSave(path, encoding.GetBytes(data), obfuscate);

        /// <summary>
        /// Saves byte array to file.
        /// </summary>
        /// <param name="path">File to save into.</param>
        /// <param name="data">Array to save.</param>
        /// <param name="obfuscate">Should data be obfuscated before saving?</param>
        /// <returns>True if operation entirely succeedeed, false if error occured.</returns>
        public static bool FileSave(string path, byte[] data, bool obfuscate) => FileHelper.FileSave(path, data, data.Length, obfuscate);

        /// <summary>
        /// Saves byte array to file.
        /// </summary>
        /// <param name="path">File to save into.</param>
        /// <param name="data">Array to save.</param>
        /// <param name="length">Length of array to save.</param>
        /// <param name="obfuscate">Should data be obfuscated before saving?</param>
        /// <returns>True if operation entirely succeedeed, false if error occured.</returns>
        public static bool FileSave(string path, byte[] data, int length, bool obfuscate) {
            // save result
            var wasSaved = true;

            FileStream stream = null;
            try {
                if (obfuscate) {
                    Obfuscator.Obfuscate(data, 0, length);
                }

                // calculating buffer size
                var bufferSize = Math.Min(128 * 1024, length);

                // creating file streamo
                stream = FileHelper.CreateFileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write, bufferSize);

                // file writing
                stream.Write(data, 0, length);
            } catch (Exception) {
                // error occured in mid of saving!
                wasSaved = false;
            } finally {
                if (stream != null) {
                    // Flush in finally can itself throw after a failed write; that exception is
                    // not caught here and leaves the method.
                    stream.Flush();
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
            }

            return wasSaved;
        }

        /// <summary>
        /// Calculates MD5 hash for path.
        /// </summary>
        /// <param name="path">Full path to file.</param>
        /// <returns>MD5 Hash for file.</returns>
        public static byte[] CalculateMD5Hash(string path) {
            FileStream stream = null;
            try {
                // let's read file
                stream = FileHelper.CreateFileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);

                // initializing MD5
                var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

                // calculating hash
                var hash = md5.ComputeHash(stream);

                // The stream is still closed by the finally block after this return.
                return hash;
            } catch {
                // this should happen if file where not exists
                return null;
            } finally {
                if (stream != null) {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
            }
        }

        /// <summary>
        /// Calculates MD5 hash for path.
        /// </summary>
        /// <param name="path">Full path to file.</param>
        /// <returns>String representation of MD5 Hash for file.</returns>
        public static string CalculateMD5HashAsString(string path) {
            var hash = FileHelper.CalculateMD5Hash(path);
            if (hash == null) {
                return null;
            }

            // A null hash from a failed read gives null here, not an empty string.
            return Conversion.ConvertToHexString(hash);
        }

        /// <summary>
        /// Determines file version.
        /// </summary>
        /// <param name="path">Path to file, whose version is to be determine.</param>
        /// <returns>File version string as major.minor.revision.build or 0.0.0.0 for failure.</returns>
        public static string FileVersion(string path) {
            try {
                return System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion.Replace(", ", ".");
            } catch {
                return "0.0.0.0";
            }
        }
    }
}
