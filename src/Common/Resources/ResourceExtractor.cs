/*
 * Loads embedded manifest resources from an assembly as a stream, a bitmap or UTF-8 text. Each
 * step catches exceptions, so a missing or unreadable resource shows up as null or false rather
 * than an exception.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Resources
{
    [ComVisible(false)]
    public static class ResourceExtractor
    {
        /// <summary>
        /// Returns null when the resource is missing or cannot be decoded. A missing resource gives
        /// a null stream, which the Bitmap constructor rejects, and that exception is caught.
        /// </summary>
        public static Bitmap LoadBitmap(string resourceName, Assembly assembly)
        {
            Bitmap bitmap = null;
            Stream assemblyResourceStream = null;
            try
            {
                assemblyResourceStream = GetAssemblyResourceStream(resourceName, assembly);
                bitmap = new Bitmap(assemblyResourceStream);
            }
            catch (Exception)
            {
            }
            finally
            {
                // The stream is closed only when no bitmap was created; a bitmap needs its stream for its lifetime.
                if (assemblyResourceStream != null && bitmap == null)
                {
                    assemblyResourceStream.Close();
                    assemblyResourceStream.Dispose();
                    assemblyResourceStream = null;
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Decodes as UTF-8, but a byte order mark in the data can select another encoding. Returns
        /// false and leaves content null on any failure, including a missing resource, because the
        /// StreamReader constructor throws on a null stream.
        /// </summary>
        public static bool ExtractAssemblyResource(string resourcePath, out string content, Assembly assembly)
        {
            StreamReader streamReader = null;
            content = null;
            try
            {
                streamReader = new StreamReader(GetAssemblyResourceStream(resourcePath, assembly), System.Text.Encoding.UTF8, true);
                content = streamReader.ReadToEnd();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                    streamReader.Dispose();
                    streamReader = null;
                }
            }
        }

        /// <summary>
        /// Uses the assembly that contains this class, not the caller's assembly.
        /// </summary>
        public static Stream GetAssemblyResourceStream(string resourcePath)
        {
            return GetAssemblyResourceStream(resourcePath, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// GetManifestResourceStream returns null for an unknown name, and any exception is also
        /// turned into null, so callers only need to check for null.
        /// </summary>
        public static Stream GetAssemblyResourceStream(string resourcePath, Assembly assembly)
        {
            Stream stream = null;
            try
            {
                stream = assembly.GetManifestResourceStream(resourcePath);
            }
            catch (Exception)
            {
                stream = null;
            }

            return stream;
        }
    }
}
