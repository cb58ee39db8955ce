/*
 * Builds the version 4 response checksum. GenerateChecksum joins the inherited description, the
 * numeric update type and, when file information is on, the download URI, the entry count and each
 * entry's fields, then hashes the text as UTF-8. The setters choose the update type, whether files
 * are included and which of two checksum types is used. ProductUpdateResponseParserV4 fills one of
 * these from parsed data and compares its output with the received checksum.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using PellaLor.Common.Security;

namespace PellaLor.Common.Update.Communication
{
    [ComVisible(false)]
    public sealed class ProductUpdateResponseBuilderV4 : ProductUpdateResponseBuilder
    {
        private ProductUpdateRequestTypeEnum _productUpdateType = ProductUpdateRequestTypeEnum.Release;
        private bool _includeFileInformation = true;
        private int _validationSchema = 3;
        
        public ProductUpdateResponseBuilderV4() {}

        public int ValidationSchema
        {
            set
            {
                if (_validationSchema == 3
                    || _validationSchema == 4)
                {
                    _validationSchema = value;
                }
                else
                {
                    throw new ArgumentException("Invalid validation schema - valid values are " + 
                                                3 + " and " + 4);
                }
            }
        }

        public ProductUpdateRequestTypeEnum ProductUpdateType
        {
            set
            {
                _productUpdateType = value;
            }
        }

        public bool IncludeFileInformation
        {
            set
            {
                _includeFileInformation = value;
            }
        }

        /// <summary>
        /// The pieces are joined with no separators, so the order and formatting here define the
        /// checksum. For example, description "Fix", an update type whose integer value is 2 and
        /// file information off give the text "Fix2". Each entry adds its two flags as '1' or '0'.
        /// </summary>
        public override string GenerateChecksum()
        {
            var sb = new StringBuilder(4096);
            
            sb.Append(Description);
            sb.Append((int)_productUpdateType);
            if (_includeFileInformation)
            {
                sb.Append(DownloadUri);
                sb.Append(FileList.Count);
                for(int i = 0, size = FileList.Count; i != size; ++i)
                {
                    var entry = FileList[i];
                    sb.Append(entry.Filename);
                    sb.Append(entry.LastSeenNumber);
                    sb.Append(entry.MD5);
                    sb.Append(entry.FileSize);
                    sb.Append(entry.HasBeenDeleted ? '1' : '0');
                    sb.Append(entry.IsMSI ? '1' : '0');
                }
            }
            if (_validationSchema == 3)
            {
                return Checksum.GenerateChecksum(sb.ToString(), Encoding.UTF8, ChecksumTypeEnum.MD5SHA384LowerCase);
            }
            if (_validationSchema == 4)
            {
                return Checksum.GenerateChecksum(sb.ToString(), Encoding.UTF8, ChecksumTypeEnum.MD5MD5LowerCase);
            }
            // Schemas other than 3 and 4 reach this throw.
            throw new ArgumentException("Illegal validation schema (" + _validationSchema + ")");
        }
    }
}
