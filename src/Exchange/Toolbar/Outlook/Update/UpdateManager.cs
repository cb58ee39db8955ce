/*
 * Checks a remote update service for a newer build of the add-in, downloads the listed files into
 * a download directory and starts the first MSI among them. Every public entry point goes through
 * the private CheckForUpdate overload, which builds a version-4 request URL, buffers the response
 * body in memory and hands it to a response parser. The parser's file list then drives the
 * per-file downloads in RunUpdate. Progress goes to an optional callback on a 0 to 100 scale: 15
 * while retrieving information, up to 95 during downloads and 100 when finished. Initialize clears
 * the download directory, and RunUpdate deletes it again when it ends normally without launching
 * an installer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Update.Communication;
using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;

namespace PellaLor.Exchange.Toolbar.Outlook.Update
{
    /// <summary>
    /// Checks for, downloads and launches product updates.
    /// </summary>
    [ComVisible(false)]
    internal static class UpdateManager
    {
        /// <summary>
        /// Product name sent with every update request; the partner ID suffix is read once, when
        /// the static field is initialized.
        /// </summary>
        private static readonly string UPDATE_PRODUCT_NAME = "SEMOutlookToolbarSFEXSRV-" + AddinConfiguration.PartnerID;

        /// <summary>
        /// Removes leftovers of previous downloads.
        /// </summary>
        internal static void Initialize()
        {
            // Deleting the whole directory also removes files that RunUpdate kept because it
            // launched an installer from them.
            DirectoryHelper.DirectoryDelete(AddinConfiguration.DownloadDirectory);
        }

        /// <summary>
        /// Downloads the available update files and launches the installer.
        /// </summary>
        internal static bool RunUpdate(int languageID, bool isAutoUpdate, UpdateProgressCallback callback)
        {
            TraceManager.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateManager.RunUpdate() :: Begin ; Running update");

            // Return value; it becomes true only after an installer process was started, and it
            // also decides whether the download directory is kept.
            bool installerLaunched = false;
            // Stays empty unless the update check succeeded, so the cleanup further down deletes
            // nothing when no download was attempted.
            string downloadDirectory = string.Empty;

            SetProgress(15, AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDRetrievingUpdateInformation), callback);

            ProductUpdateResponseParser responseParser;
            // Proceeds only when the service answered and listed files; otherwise control falls
            // through to the final progress report and the method returns false.
            if (CheckForUpdate(languageID, isAutoUpdate, out responseParser) && responseParser.HasAvailableFiles)
            {
                try
                {
                    downloadDirectory = AddinConfiguration.DownloadDirectory;
                    if (DirectoryHelper.DirectoryEnsureExists(downloadDirectory))
                    {
                        string installerFileName = string.Empty;
                        int fileCount = responseParser.FileList.Length;
                        // The 80 points between 15 and 95 are split evenly: with four files each
                        // gets 20, so progress reports 35, 55, 75 and 95. The zero guard avoids a
                        // division by zero, although the loop then runs no iterations.
                        double progressPerFile = 80d / (fileCount == 0 ? 1 : fileCount);

                        for (int index = 0; index < fileCount; index++)
                        {
                            ProductUpdateResponseFileEntry fileEntry = responseParser.FileList[index];
                            // Entries flagged as deleted get neither a download nor a progress
                            // report, and they cannot become the installer.
                            if (fileEntry.HasBeenDeleted)
                            {
                                continue;
                            }

                            // Progress is reported before the download starts, so the value names
                            // the file being fetched, not one already finished.
                            SetProgress(15 + Convert.ToInt32((index + 1) * progressPerFile),
                                string.Format(AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDDownloadingFilename), fileEntry.Filename), callback);

                            if (!DownloadFile(responseParser, fileEntry, downloadDirectory))
                            {
                                // A file that fails every retry ends the update with false at
                                // once; returning here also bypasses the directory cleanup, the
                                // final progress report and the end trace below.
                                return false;
                            }

                            // Only the first MSI in list order becomes the installer; later MSI
                            // files are still downloaded but not launched.
                            if (fileEntry.IsMSI && string.IsNullOrEmpty(installerFileName))
                            {
                                installerFileName = fileEntry.Filename;
                            }
                        }

                        if (!string.IsNullOrEmpty(installerFileName))
                        {
                            string installerPath = Path.Combine(downloadDirectory, installerFileName);
                            TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "UpdateManager.RunUpdate() ; Executing \"{0}\"", installerPath);
                            // No result from the launch is inspected; reaching the next line marks
                            // the installer as launched, which keeps the download directory in
                            // place.
                            ProcessHelper.LaunchProcess(installerPath, false, ProcessWindowStyle.Normal);
                            installerLaunched = true;
                        }
                    }
                    else
                    {
                        TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 8192, "UpdateManager.RunUpdate() ; Failed to create download directory: \"{0}\"", downloadDirectory);
                    }
                }
                catch (Exception ex)
                {
                    // An exception during directory creation, download or launch is logged, and
                    // the method continues to cleanup with installerLaunched as it stood.
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 1, "UpdateManager.RunUpdate() failed ; An error has occurred: {0} ;\n{1}", ex.Message, ex.StackTrace);
                }
            }

            // Without a launched installer the downloaded files are removed; when
            // downloadDirectory was never assigned, nothing is deleted.
            if (!installerLaunched && !string.IsNullOrEmpty(downloadDirectory))
            {
                DirectoryHelper.DirectoryDelete(downloadDirectory);
            }

            if (callback != null)
            {
                SetProgress(100, AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDFinished), callback);
                Thread.Sleep(250);
            }

            TraceManager.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateManager.RunUpdate() :: End ; Update procedure finished ; Retval={0}", installerLaunched);
            return installerLaunched;
        }

        /// <summary>
        /// Checks whether an update is available and reports the progress.
        /// </summary>
        internal static bool CheckForUpdate(int languageID, bool isAutoUpdate, UpdateProgressCallback callback, out bool updateAvailable, out string description)
        {
            TraceManager.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateManager.CheckForUpdate() ; Checking for update");

            SetProgress(15, AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDRetrievingUpdateInformation), callback);
            if (callback != null)
            {
                Thread.Sleep(250);
            }

            // Delegates to the overload that also builds the description text. Its bool result is
            // ignored, so this method returns true even when the service could not be reached;
            // that failure shows only as updateAvailable being false.
            CheckForUpdate(languageID, isAutoUpdate, out updateAvailable, out description);

            if (callback != null)
            {
                SetProgress(100, updateAvailable
                    ? AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDAnUpdateExistsForTheToolbar)
                    : AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDFinished), callback);
                Thread.Sleep(250);
            }

            TraceManager.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateManager.CheckForUpdate() ; Update check finished ; updateAvailable=" + updateAvailable);
            return true;
        }

        /// <summary>
        /// Turns a successful check that lists files into updateAvailable true and a description
        /// made of the formatted version line, a blank line and the service's own description.
        /// Every other outcome yields false and an empty description.
        /// </summary>
        private static bool CheckForUpdate(int languageID, bool isAutoUpdate, out bool updateAvailable, out string description)
        {
            ProductUpdateResponseParser responseParser;
            if (CheckForUpdate(languageID, isAutoUpdate, out responseParser) && responseParser.HasAvailableFiles)
            {
                updateAvailable = true;
                // The version shown comes from the first file entry's LastSeenNumber, converted
                // back to dotted form and prefixed with "v", whether or not that entry is flagged
                // as deleted.
                description = string.Format(AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.TextIDNewVersionIsAvailableForUpdate),
                                  AddinConfiguration.ProductShortName(languageID),
                                  "v" + Conversion.ConvertLongToVersionNumber(responseParser.FileList[0].LastSeenNumber))
                              + "\r\n\r\n" + responseParser.Description;
                return true;
            }

            updateAvailable = false;
            description = string.Empty;
            return false;
        }

        /// <summary>
        /// Shared core of every update check: builds the request, buffers the response in memory
        /// and parses it as UTF-8 text. It returns true with a parser only when the HTTP download
        /// succeeded; a failed download or any exception yields false and a null parser.
        /// </summary>
        private static bool CheckForUpdate(int languageID, bool isAutoUpdate, out ProductUpdateResponseParser responseParser)
        {
            MemoryStream responseStream = null;
            try
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateManager.CheckForUpdate() :: Begin");

                ProductUpdateRequestBuilder requestBuilder = CreateRequestBuilder(languageID, isAutoUpdate);
                string requestUrl = requestBuilder.BuildUpdateRequestUrl();

                // 4096 is only the initial capacity; the MemoryStream grows as the body is copied
                // in.
                responseStream = new MemoryStream(4096);
                if (DownloadFile(requestUrl, responseStream))
                {
                    // ToArray copies the whole buffered body regardless of the stream's current
                    // position, which sits at the end after the copy.
                    string body = Encoding.UTF8.GetString(responseStream.ToArray());
                    responseParser = CreateResponseParser(body);
                    return true;
                }

                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "UpdateManager.CheckForUpdate() ; Failed to retrieve update information");
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 1, "UpdateManager.CheckForUpdate() failed ; An error has occurred: {0} ;\n{1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                // Disposing in finally releases the buffer on every path, including the success
                // return inside the try.
                if (responseStream != null)
                {
                    responseStream.Dispose();
                }
                TraceManager.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateManager.CheckForUpdate() :: End");
            }

            // Reached only after a failed download or an exception, because the success path
            // returns inside the try.
            responseParser = null;
            return false;
        }

        private static ProductUpdateRequestBuilder CreateRequestBuilder(int languageID, bool isAutoUpdate)
        {
            // The provider is asked for version 4 and the result is cast to the V4 builder; if
            // another type came back, the cast would throw inside the caller's try and be logged
            // there.
            ProductUpdateRequestBuilderV4 requestBuilder = (ProductUpdateRequestBuilderV4)ProductUpdateRequestBuilderProvider.Create(4);
            requestBuilder.ISO639_1_LanguageCode = TextResource.ISO639_1_LanguageCode(languageID);
            requestBuilder.ProductName = UPDATE_PRODUCT_NAME;
            requestBuilder.LastSeenNumber = Conversion.ConvertVersionNumberToLong(AddinConfiguration.ProductVersion);
            requestBuilder.IsAutoUpdate = isAutoUpdate;
            requestBuilder.UpdateKey = string.Empty;
            return requestBuilder;
        }

        private static ProductUpdateResponseParser CreateResponseParser(string body)
        {
            return ProductUpdateResponseParserProvider.Create(4, 3, body);
        }

        /// <summary>
        /// Downloads a single update file, validating its checksum; tries up to five times.
        /// </summary>
        private static bool DownloadFile(ProductUpdateResponseParser responseParser, ProductUpdateResponseFileEntry fileEntry, string downloadPath)
        {
            // Five attempts, numbered 0 to 4; only the last attempt logs its failure, so earlier
            // failures leave no trace.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                bool isLastAttempt = attempt == 4;
                FileStream fileStream = null;
                try
                {
                    // FileMode.Create truncates any file left by a previous attempt, so each retry
                    // starts from an empty file; FileShare.None keeps other handles out while it
                    // is written.
                    fileStream = new FileStream(Path.Combine(downloadPath, fileEntry.Filename), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 16384);
                    if (DownloadFile(responseParser.BuildFileDownloadUri(fileEntry), fileStream))
                    {
                        fileStream.Flush();
                        // Rewinds after flushing so that ValidateMD5 reads the file from its first
                        // byte.
                        fileStream.Position = 0L;
                        // Only TriState.True counts as valid; False and Unknown both lead to
                        // another attempt.
                        if (fileEntry.ValidateMD5(fileStream) == TriState.True)
                        {
                            return true;
                        }

                        if (isLastAttempt)
                        {
                            TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 8193, "UpdateManager.DownloadFile() ; Checksum validation failed for file: \"{0}\"", fileEntry.Filename);
                        }
                        else
                        {
                            // Only a checksum mismatch waits 500 ms before the next attempt; a
                            // failed download or an exception retries at once.
                            Thread.Sleep(500);
                        }
                    }
                    else if (isLastAttempt)
                    {
                        TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 8194, "UpdateManager.DownloadFile() ; Failed to download: \"{0}\"", fileEntry.Filename);
                    }
                }
                catch (Exception ex)
                {
                    if (isLastAttempt)
                    {
                        TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 1, "UpdateManager.DownloadFile() failed ; An error has occurred: {0} ;\n{1}", ex.Message, ex.StackTrace);
                    }
                }
                finally
                {
                    // Closing the file on every attempt lets the next attempt's FileMode.Create
                    // reopen the same path.
                    if (fileStream != null)
                    {
                        fileStream.Flush();
                        fileStream.Close();
                    }
                }
            }

            // Reached after all five attempts fail; the file from the last attempt stays on disk.
            return false;
        }

        /// <summary>
        /// Forwards progress only when a callback was supplied, always with 100 as the total.
        /// </summary>
        private static void SetProgress(int step, string message, UpdateProgressCallback callback)
        {
            if (callback != null)
            {
                callback(step, 100, message);
            }
        }

        /// <summary>
        /// Copies the HTTP response of the given URL into the given stream.
        /// </summary>
        private static bool DownloadFile(string url, Stream responseStream)
        {
            HttpWebResponse response = null;
            try
            {
                // GetResponse throws for HTTP error statuses; that exception is caught below, so
                // an error status ends with false instead of an empty copy.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                response = (HttpWebResponse)request.GetResponse();
                Stream stream = response.GetResponseStream();
                if (stream != null)
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead;
                    // Copies 4 KB chunks until Read returns 0 at end of stream; the target is left
                    // positioned at its end, so callers rewind it or use ToArray.
                    while ((bytesRead = stream.Read(buffer, 0, 4096)) != 0)
                    {
                        responseStream.Write(buffer, 0, bytesRead);
                    }
                    // True means only that the body was copied completely; callers still validate
                    // the checksum or parse the content.
                    return true;
                }

                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 8195, "UpdateManager.DownloadFile() ; Failed to acquire response stream");
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 1, "UpdateManager.DownloadFile() failed ; An error has occurred: {0} ;\n{1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                if (response != null)
                {
                    // Closing the response also closes its stream, on both the success and the
                    // failure path.
                    response.Close();
                }
            }

            return false;
        }
    }
}
