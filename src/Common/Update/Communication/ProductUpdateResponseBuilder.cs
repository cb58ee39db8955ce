/*
 * Holds the fields that go into an update response (description, download URI and a mutable file
 * list) for subclasses that turn them into a checksum through GenerateChecksum. Callers fill the
 * properties and add entries to FileList before asking for the checksum.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Update.Communication
{
    [ComVisible(false)]
    public abstract class ProductUpdateResponseBuilder
    {
        private string _downloadUri = string.Empty;
        private string _updateText = string.Empty;
        private readonly List<ProductUpdateResponseFileEntry> _fileList;
        
        protected ProductUpdateResponseBuilder()
        {
            _fileList = new List<ProductUpdateResponseFileEntry>();
        }

        public abstract string GenerateChecksum();

        public string DownloadUri
        {
            get
            {
                return _downloadUri;
            }
            // Setting "files" stores "files/" and "files/" is kept as is, so file names can be
            // appended directly; a null value throws at EndsWith.
            set
            {
                _downloadUri = value;
                if(!_downloadUri.EndsWith("/"))
                {
                    _downloadUri += "/";
                }
            }
        }

        public string Description
        {
            get
            {
                return _updateText;
            }
            set
            {
                _updateText = value;
            }
        }

        public List<ProductUpdateResponseFileEntry> FileList
        {
            get
            {
                return _fileList;
            }
        }
    }
}
