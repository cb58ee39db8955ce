using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO
{
    /// <summary>
    ///     A static class for managing directories.
    /// </summary>
    [ComVisible(false)]
    public static class DirectoryHelper
    {
        /// <summary>
        ///     Checks if given directory exists.
        /// </summary>
        /// <param name="path">
        ///     The path of the direcotry.
        /// </param>
        /// <returns>
        ///     Returns true if directory exists, false in all other circumstances.
        /// </returns>
        public static bool DirectoryExists(string path)
        {
            try
            {
                // Directory.Exists already returns false for invalid or inaccessible paths; the
                // catch returns false for anything else that is thrown.
                return Directory.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        ///     Ensures that the specified directory path exists. If the directory
        ///     doesn't exist, it will attempt to create it.
        /// </summary>
        /// <param name="path">
        ///     The path of the directory to ensure that it exists.
        /// </param>
        /// <returns>
        ///     Returns true if the directory exists or could be successfully created. If not false is returned.
        /// </returns>
        public static bool DirectoryEnsureExists(string path)
        {
            try
            {
                var info = new DirectoryInfo(path);
                if (!info.Exists)
                {
                    // Creates missing parent directories too. Any failure, such as access denied
                    // or an invalid path, returns false.
                    info.Create();
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        ///     Ensures that the directory specified is delete, including all files and directories in that directory.
        /// </summary>
        /// <param name="path">The path of the directory to delete entirely.</param>
        /// <returns>Returns true on success. If for some reason it fails, false is returns.</returns>
        public static bool DirectoryDelete(string path)
        {
            try
            {
                var info = new DirectoryInfo(path);
                if (info.Exists)
                {
                    // Recursive delete; a missing directory counts as success. A failure partway
                    // through returns false and can leave some contents deleted.
                    info.Delete(true);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }
    }
}
