/*
 * Holds one file's entry from an update response (name, counter, stored hash, size, deleted and
 * MSI flags) and checks a stream's content against the stored hash. Only seekable streams are
 * checked, and their position is restored afterwards.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Security;

namespace PellaLor.Common.Update.Communication
{
    [ComVisible(false)]
    public sealed class ProductUpdateResponseFileEntry
    {
        public readonly string Filename;
        public readonly long LastSeenNumber;
        public readonly string MD5;
        public readonly long FileSize;
        public readonly bool HasBeenDeleted;
        public readonly bool IsMSI;
    
        public ProductUpdateResponseFileEntry(string filename, long lastSeenNumber, string md5, long fileSize, bool hasBeenDeleted, bool isMSI)
        {
            Filename = filename;
            LastSeenNumber = lastSeenNumber;
            MD5 = md5;
            FileSize = fileSize;
            HasBeenDeleted = hasBeenDeleted;
            IsMSI = isMSI;
        }

        public TriState ValidateMD5(Stream dataStream)
        {
            return ValidateMD5(MD5, dataStream);
        }

        /// <summary>
        /// Matches ignore letter case, so stored and computed strings differing only in case still
        /// count as equal.
        /// </summary>
        public static TriState ValidateMD5(string md5, Stream dataStream)
        {
            if (dataStream.CanSeek)
            {
                long origPosition = dataStream.Position;
                try
                {
                    return Functions.StringCompareIgnoreCase(md5, Hashing.MD5Hash(dataStream)) ? TriState.True : TriState.False;
                }
                catch (Exception)
                {
                    // Any exception while hashing counts as a mismatch instead of propagating.
                    return TriState.False;
                }
                finally
                {
                    // Runs on every path, so the caller's stream is back where it started even
                    // after a failure.
                    dataStream.Position = origPosition;
                }
            }
            // A non-seekable stream is never read, since its position could not be restored.
            return TriState.Unknown;
        }
    }
}
