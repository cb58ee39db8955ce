/*
 * Provides the shared state and helpers for parsing an update response body. A subclass
 * constructor calls Initialize, which picks plain text or XML from the start of the body and hands
 * it to the matching abstract parse method. That method fills the description, download URI and
 * file list through the setters and returns whether the response is valid, which
 * UpdateInformationAvailable then reports. Readers use HasAvailableFiles and BuildFileDownloadUri
 * afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Update.Communication
{
    [ComVisible(false)]
    public abstract class ProductUpdateResponseParser
    {
        private bool _isValid;
        private string _downloadUrl = string.Empty;
        private string _description = string.Empty;
        /// <summary>
        /// Starts as an empty array, not null, so Length checks work when no file list was parsed.
        /// </summary>
        private ProductUpdateResponseFileEntry[] _fileList = new ProductUpdateResponseFileEntry[0];

        protected ProductUpdateResponseParser()
        {
        }

        protected void Initialize(string body)
        {
            try
            {
                var format = DetectResponseFormat(body);
                switch(format)
                {
                    case ProductUpdateResponseFormatEnum.PlainText:
                        _isValid = ParsePlainText(body);
                        break;
                    case ProductUpdateResponseFormatEnum.Xml:
                        _isValid = ParseXml(body);
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception from detection or parsing, including a null body, leaves the
                // response invalid instead of escaping the constructor.
                _isValid = false;
            }
        }

        protected abstract bool ParsePlainText(string body);

        protected abstract bool ParseXml(string body);

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public string DownloadUri
        {
            set
            {
                _downloadUrl = value;
                if(!_downloadUrl.EndsWith("/"))
                {
                    _downloadUrl += "/";
                }
            }
            get
            {
                return _downloadUrl;
            }
        }

        /// <summary>
        /// With DownloadUri set to "files", an entry named "a.exe" yields "files/a.exe"; if
        /// DownloadUri was never set, the file name is returned alone.
        /// </summary>
        public string BuildFileDownloadUri(ProductUpdateResponseFileEntry entry)
        {
            return _downloadUrl + entry.Filename;
        }

        public ProductUpdateResponseFileEntry[] FileList
        {
            get
            {
                return _fileList;
            }
            set
            {
                _fileList = value;
            }
        }

        public bool HasAvailableFiles
        {
            get
            {
                // Walks from the last entry toward the first and stops at the first one not marked
                // deleted. An invalid response, an empty list, or a list where every entry is
                // deleted gives false.
                if(UpdateInformationAvailable)
                {
                    var fileCount = _fileList.Length;
                    if(fileCount != 0)
                    {
                        int i = fileCount;
                        while(i != 0)
                        {
                            --i;
                            if(!_fileList[i].HasBeenDeleted)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        public bool UpdateInformationAvailable
        {
            get
            {
                return _isValid;
            }
        }

        private static ProductUpdateResponseFormatEnum DetectResponseFormat(string body)
        {
            // The test is case-sensitive and anchored at position 0, so leading whitespace sends
            // an XML body to the plain-text parser.
            if(body.StartsWith("<?xml "))
            {
                return ProductUpdateResponseFormatEnum.Xml;
            }
            return ProductUpdateResponseFormatEnum.PlainText;
        }

        protected static string DecodeString(ProductUpdateResponseFormatEnum responseFormat, string str)
        {
            switch(responseFormat)
            {
                case ProductUpdateResponseFormatEnum.PlainText:
                    // Plain-text lines cannot hold line breaks, so "A|BR|B" becomes "A", CR LF,
                    // "B".
                    return str.Replace("|BR|", "\r\n");
                case ProductUpdateResponseFormatEnum.Xml:
                    return Functions.HtmlDecode(str);
            }
            return str;
        }
    }
}
