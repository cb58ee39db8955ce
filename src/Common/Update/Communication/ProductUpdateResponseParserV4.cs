/*
 * Parses a version 4 update response, in either a line-based text layout or XML, into the
 * inherited description, download URI and file list plus the update type. It accepts the response
 * only if the checksum carried in the body matches one recomputed from those parsed values. Both
 * parse methods run from Initialize, which the constructor calls, and both end in
 * ValidateChecksum, which feeds the parsed fields into ProductUpdateResponseBuilderV4 under the
 * stored validation schema. The base class catches any exception along the way and marks the
 * response invalid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Parser.Spart.Actions;
using PellaLor.Common.Parser.Spart.Parsers.Composite;
using PellaLor.Common.Parser.Spart.Parsers.StringParsers;
using PellaLor.Common.Parser.Spart.Parsers.StringParsers.Custom;
using StringScanner = PellaLor.Common.Parser.Spart.Scanners.StringScanner;

namespace PellaLor.Common.Update.Communication
{
    [ComVisible(false)]
    public sealed class ProductUpdateResponseParserV4 : ProductUpdateResponseParser
    {
        private ProductUpdateRequestTypeEnum _productUpdateType;
        /// <summary>
        /// The initializer is always replaced in the constructor. Values other than 3 and 4 make
        /// the builder's GenerateChecksum throw during validation, so such a response ends up
        /// invalid.
        /// </summary>
        private readonly int _validationSchema = 3;

        public ProductUpdateResponseParserV4(string body, int validationSchema)
        {
            // Assigned before Initialize because parsing ends in ValidateChecksum, which reads
            // this schema.
            _validationSchema = validationSchema;
            Initialize(body);
        }

        public int ValidationSchema
        {
            get
            {
                return _validationSchema;
            }
        }

        public ProductUpdateRequestTypeEnum ProductUpdateType
        {
            get
            {
                return _productUpdateType;
            }
            set
            {
                _productUpdateType = value;
            }
        }

        /// <summary>
        /// Expects lines in this order: checksum, description and update type, then optionally the
        /// download URL and file count. These are followed by that many entries of six lines each:
        /// name, number, MD5, size, deleted flag and MSI flag. The Act handlers copy matched text
        /// into locals or properties, and the header and the entries are parsed in two passes.
        /// </summary>
        protected override bool ParsePlainText(string body)
        {
            var newLineParser = new NewLineParser();
            
            string checksum = string.Empty;
            var headerParser = StringOps.Sequence(
                new MD5Parser(),
                newLineParser
            );
            // The checksum is only captured here; it is compared after all other fields are set.
            headerParser.FirstParser.Act += (sender, args) => checksum = args.Value;

            var descriptionParser = StringOps.Sequence(
                new AnyCharInArrayStringParser(new[] {'\r', '\n'}, true),
                newLineParser
            );
            descriptionParser.FirstParser.Act += (sender, args) => Description = DecodeString(ProductUpdateResponseFormatEnum.PlainText, args.Value);

            var typeParser = StringOps.Sequence(
                new NumberParser(1, 1),
                newLineParser
            );
            typeParser.FirstParser.Act += (sender, args) => ProductUpdateType = (ProductUpdateRequestTypeEnum)Convert.ToInt32(args.Value);
            
            var httpUriParser = StringOps.Sequence(
                new HttpUrlParser(),
                newLineParser
            );
            httpUriParser.FirstParser.Act += (sender, args) => DownloadUri = args.Value;
            
            List<ProductUpdateResponseFileEntry> fileList = null;
            // int.MinValue marks that no count was read, so a body without the optional URL and
            // count block takes the no-files branch below.
            int fileCount = int.MinValue;
            var fileCountParser = StringOps.Sequence(
                new NumberParser(),
                newLineParser
            );
            fileCountParser.FirstParser.Act += (sender, args) =>
            {
                fileCount = Convert.ToInt32(args.Value);
                if(fileCount >= 0)
                {
                    // The list is only used when fileCount is positive, the one case where entries
                    // are parsed below.
                    fileList = new List<ProductUpdateResponseFileEntry>(fileCount);
                }
            };
            
            var headerResult = StringOps.Sequence(
                    headerParser,
                    descriptionParser,
                    typeParser,
                    StringOps.Optional(StringOps.Sequence(
                        httpUriParser,
                        fileCountParser
                    ))
                ).Parse(new StringScanner(body));
            if(headerResult.Success)
            {
                // A count of 0 or a missing count skips entry parsing and validates the header
                // alone. FileList then stays empty, so the checksum covers only description and
                // type even if a URL was given.
                if(fileCount > 0)
                {
                    string filename = string.Empty;
                    long lsn = long.MinValue;
                    string md5 = string.Empty;
                    long fileSize = long.MinValue;
                    var deleted = TriState.Unknown;
                    var isMSI = TriState.Unknown;
                    var entryParser = StringOps.Sequence(
                        new AnyCharInArrayStringParser(new[] {'\r', '\n'}, true),
                        newLineParser
                    );
                    entryParser.FirstParser.Act += (sender, args) => filename = args.Value;
                    
                    var lsnParser = StringOps.Sequence(
                        new NumberParser(),
                        newLineParser
                    );
                    lsnParser.FirstParser.Act += (sender, args) => lsn = Convert.ToInt64(args.Value);
                    
                    var md5Parser = StringOps.Sequence(
                        new MD5Parser(),
                        newLineParser
                    );
                    md5Parser.FirstParser.Act += (sender, args) => md5 = args.Value;
                    
                    var fileSizeParser = StringOps.Sequence(
                        new NumberParser(),
                        newLineParser
                    );
                    fileSizeParser.FirstParser.Act += (sender, args) => fileSize = Convert.ToInt64(args.Value);
                    
                    var deletedParser = StringOps.Sequence(
                        new NumberParser(1, 1),
                        newLineParser
                    );
                    // Any digit other than "1" counts as not deleted; the XML path, by contrast,
                    // accepts only "1" or "0".
                    deletedParser.FirstParser.Act += (sender, args) => deleted = args.Value == "1" ? TriState.True : TriState.False;
                    
                    var isMSIParser = StringOps.Sequence(
                        new NumberParser(1, 1),
                        newLineParser
                    );
                    isMSIParser.FirstParser.Act += (sender, args) => isMSI = args.Value == "1" ? TriState.True : TriState.False;
                    
                    var fileEntryParser = StringOps.Sequence(
                        entryParser,
                        lsnParser,
                        md5Parser,
                        fileSizeParser,
                        deletedParser,
                        isMSIParser
                    );
                    // Reads the locals set by the six field handlers for the current entry; the
                    // same locals are overwritten for each entry.
                    fileEntryParser.Act += (sender, args) => fileList.Add(new ProductUpdateResponseFileEntry(filename, lsn, md5, fileSize, deleted == TriState.True, isMSI == TriState.True));
                    
                    var fileListParser = new RepetitionParser<char, string>(
                        fileEntryParser,
                        fileCount
                    );
                    
                    // A new scanner starts just past the header, at its offset plus length, and
                    // RepetitionParser is given the count read from the header.
                    var result = fileListParser.Parse(new StringScanner(body, headerResult.Offset + headerResult.Length));
                    if(result.Success)
                    {
                        // FileList is set before ValidateChecksum because the checksum is rebuilt
                        // from it.
                        FileList = fileList.ToArray();
                        return ValidateChecksum(checksum);
                    }
                }
                else
                {
                    return ValidateChecksum(checksum);
                }
            }
            // A failed header or entry parse returns false without checking the checksum.
            return false;
        }

        /// <summary>
        /// Expects a root r with children c (checksum), d (description), t (update type) and
        /// optionally u (download URL) with a list l whose items hold n, l, m, s, d and i in
        /// exactly that order. A missing c, d or t returns false. A missing u skips the file list
        /// and validates on description and type alone.
        /// </summary>
        protected override bool ParseXml(string body)
        {
            var doc = new XmlDocument();
            // With the resolver cleared, LoadXml does not fetch external resources referenced by
            // the body.
            doc.XmlResolver = null;
            doc.LoadXml(body);
            // checksumNode is reused as the cursor for every node read below, not only the
            // checksum.
            XmlNode checksumNode = doc.SelectSingleNode("/r/c");
            if(checksumNode != null)
            {
                var checksum = checksumNode.InnerText;
                checksumNode = doc.SelectSingleNode("/r/d");
                if(checksumNode != null)
                {
                    Description = DecodeString(ProductUpdateResponseFormatEnum.Xml, checksumNode.InnerText);
                    checksumNode = doc.SelectSingleNode("/r/t");
                    if(checksumNode != null)
                    {
                        // A non-numeric type throws FormatException here, which the base class
                        // turns into an invalid response.
                        ProductUpdateType = (ProductUpdateRequestTypeEnum)Convert.ToInt32(checksumNode.InnerText);
                        checksumNode = doc.SelectSingleNode("/r/u");
                        if(checksumNode != null)
                        {
                            DownloadUri = checksumNode.InnerText;
                            var entryList = new List<ProductUpdateResponseFileEntry>(20);
                            // If u is present but l is not, SelectSingleNode returns null and
                            // foreach over null throws, so the response becomes invalid. Each
                            // child node of l is one file entry.
                            foreach(XmlNode node in doc.SelectSingleNode("/r/l"))
                            {
                                string filename = string.Empty;
                                // These start at sentinel values. A missing, misplaced or
                                // unrecognized child leaves one in place, and the check below then
                                // rejects the whole response.
                                long lsn = long.MinValue;
                                string md5 = string.Empty;
                                long fileSize = long.MinValue;
                                var deleted = TriState.Unknown;
                                var isMSI = TriState.Unknown;
                                checksumNode = node.FirstChild;
                                if(checksumNode != null && checksumNode.Name == "n")
                                {
                                    filename = checksumNode.InnerText;
                                    checksumNode = checksumNode.NextSibling;
                                    if(checksumNode != null && checksumNode.Name == "l")
                                    {
                                        lsn = Convert.ToInt64(checksumNode.InnerText);
                                        checksumNode = checksumNode.NextSibling;
                                        if(checksumNode != null && checksumNode.Name == "m")
                                        {
                                            md5 = checksumNode.InnerText;
                                            checksumNode = checksumNode.NextSibling;
                                            if(checksumNode != null && checksumNode.Name == "s")
                                            {
                                                fileSize = Convert.ToInt64(checksumNode.InnerText);
                                                checksumNode = checksumNode.NextSibling;
                                                if(checksumNode != null && checksumNode.Name == "d")
                                                {
                                                    // Only exactly "1" or "0" is accepted; other text
                                                    // leaves deleted Unknown, which fails the check
                                                    // below.
                                                    if(checksumNode.InnerText == "1")
                                                    {
                                                        deleted = TriState.True;
                                                    }
                                                    else if(checksumNode.InnerText == "0")
                                                    {
                                                        deleted = TriState.False;
                                                    }
                                                    checksumNode = checksumNode.NextSibling;
                                                    if(checksumNode != null && checksumNode.Name == "i")
                                                    {
                                                        if(checksumNode.InnerText == "1")
                                                        {
                                                            isMSI = TriState.True;
                                                        }
                                                        else if(checksumNode.InnerText == "0")
                                                        {
                                                            isMSI = TriState.False;
                                                        }
                                                        checksumNode = checksumNode.NextSibling;
                                                        // A seventh child after i also rejects the whole
                                                        // response.
                                                        if(checksumNode != null)
                                                        {
                                                            return false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // An empty n also fails here, since an empty filename is the
                                // sentinel. One bad entry returns false for the entire response
                                // rather than being skipped.
                                if(filename != string.Empty
                                   && lsn != long.MinValue
                                   && md5 != string.Empty
                                   && fileSize != long.MinValue
                                   && deleted != TriState.Unknown
                                   && isMSI != TriState.Unknown)
                                {
                                    entryList.Add(new ProductUpdateResponseFileEntry(
                                        filename,
                                        lsn,
                                        md5,
                                        fileSize,
                                        deleted == TriState.True,
                                        isMSI == TriState.True));
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            // Entries are stored before validation so the rebuilt checksum
                            // includes them.
                            FileList = entryList.ToArray();
                        }
                        return ValidateChecksum(checksum);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Recomputes the checksum by copying the parsed fields into a fresh
        /// ProductUpdateResponseBuilderV4, then compares it with the received value. A parsed
        /// DownloadUri already ends in '/', so the builder keeps it unchanged.
        /// </summary>
        private bool ValidateChecksum(string checksum)
        {
            var responseBuilder = new ProductUpdateResponseBuilderV4();
            responseBuilder.ValidationSchema = ValidationSchema;
            responseBuilder.DownloadUri = DownloadUri;
            responseBuilder.Description = Description;
            responseBuilder.ProductUpdateType = ProductUpdateType;
            responseBuilder.FileList.AddRange(FileList);
            // File data enters the checksum only when there is at least one entry and a non-empty
            // URI. A response with a URL but no entries is hashed on description and type only,
            // matching the no-files paths in both parsers.
            responseBuilder.IncludeFileInformation = FileList.Length != 0 && !string.IsNullOrEmpty(DownloadUri);
            // The comparison ignores case, so a checksum written in upper case still matches.
            return Functions.StringCompareIgnoreCase(responseBuilder.GenerateChecksum(), checksum);
        }
    }
}
