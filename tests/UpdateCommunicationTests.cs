/*
 * Round-trips product update responses built with the V4 builder, in plain text and in XML,
 * through the parser that ProductUpdateResponseParserProvider.Create returns. A changed type or
 * file size must make the checksum check fail. Update request URLs are checked for their
 * parameters and a checksum that can be recomputed. The repetition parser is exercised on a string
 * scanner, including how it rewinds after a failed match.
 */
using System.Linq;
using System.Reflection;
using PellaLor.Common.Parser.Spart.Parsers.Composite;
using PellaLor.Common.Parser.Spart.Parsers.Primitives;
using PellaLor.Common.Parser.Spart.Scanners;
using PellaLor.Common.Update.Communication;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    public class UpdateCommunicationTests
    {
        /// <summary>
        /// The description holds a CRLF, and the two entries differ in every field, so a swapped or
        /// lost value in either format shows up in the comparison.
        /// </summary>
        private static ProductUpdateResponseBuilderV4 TwoFileResponse()
        {
            var builder = new ProductUpdateResponseBuilderV4 { Description = "New version\r\nwith fixes", ProductUpdateType = ProductUpdateRequestTypeEnum.Release, DownloadUri = "http://update.pellalor.com/Enterprise/Files" };
            builder.FileList.Add(new ProductUpdateResponseFileEntry("Setup.msi", 1407379178520576L, "0123456789ABCDEF0123456789ABCDEF", 2048, false, true));
            builder.FileList.Add(new ProductUpdateResponseFileEntry("old.dll", 42, "fedcba9876543210fedcba9876543210", 7, true, false));
            return builder;
        }

        private static string PlainText(ProductUpdateResponseBuilderV4 builder, string type)
        {
            // Plain text puts one value per CRLF line: the checksum, the description and the type.
            // Each CRLF in the description becomes |BR| so that it stays on one line, and the
            // Description assertion expects the parser to restore it.
            string body = builder.GenerateChecksum() + "\r\n" + builder.Description.Replace("\r\n", "|BR|") + "\r\n" + type + "\r\n";
            // With no files the body ends after the type, leaving out the URI and count lines.
            if (builder.FileList.Count == 0)
            {
                return body;
            }
            // The URI and the file count come next, followed by six lines per file with flags
            // written as 1 or 0. Two files give 2 + 12 = 14 lines after the type.
            body += builder.DownloadUri + "\r\n" + builder.FileList.Count + "\r\n";
            foreach (var f in builder.FileList)
            {
                body += string.Join("\r\n", f.Filename, f.LastSeenNumber, f.MD5, f.FileSize, f.HasBeenDeleted ? 1 : 0, f.IsMSI ? 1 : 0) + "\r\n";
            }
            return body;
        }

        private static string Xml(ProductUpdateResponseBuilderV4 builder, string type)
        {
            // The XML form uses one-letter elements, with one <x> per file inside <l>. It carries
            // the same values and 1/0 flags, but the description keeps its real line break.
            string files = string.Concat(builder.FileList.Select(f => $"<x><n>{f.Filename}</n><l>{f.LastSeenNumber}</l><m>{f.MD5}</m><s>{f.FileSize}</s><d>{(f.HasBeenDeleted ? 1 : 0)}</d><i>{(f.IsMSI ? 1 : 0)}</i></x>"));
            // In both forms the checksum comes from the builder, whose type is Release, whatever
            // type string is passed in; the wrong-checksum test relies on this.
            return $"<?xml version=\"1.0\"?><r><c>{builder.GenerateChecksum()}</c><d>{builder.Description}</d><t>{type}</t><u>{builder.DownloadUri}</u><l>{files}</l></r>";
        }

        [Fact]
        public void TwoFileResponseParsesBackInPlainTextAndXml()
        {
            var builder = TwoFileResponse();
            foreach (string body in new[] { PlainText(builder, "1"), Xml(builder, "1") })
            {
                // The same provider call must read either format, and the cast below shows that it
                // returns the V4 parser.
                var parser = ProductUpdateResponseParserProvider.Create(4, 3, body);
                Assert.True(parser.UpdateInformationAvailable, body);
                Assert.Equal(builder.Description, parser.Description);
                Assert.Equal(ProductUpdateRequestTypeEnum.Release, ((ProductUpdateResponseParserV4)parser).ProductUpdateType);
                // The parsed URI gains a trailing slash that the builder's value lacks.
                Assert.Equal("http://update.pellalor.com/Enterprise/Files/", parser.DownloadUri);
                Assert.Equal(builder.FileList.Select(f => new { f.Filename, f.LastSeenNumber, f.MD5, f.FileSize, f.HasBeenDeleted, f.IsMSI }),
                             parser.FileList.Select(f => new { f.Filename, f.LastSeenNumber, f.MD5, f.FileSize, f.HasBeenDeleted, f.IsMSI }));
                Assert.True(parser.HasAvailableFiles);
            }
        }

        [Fact]
        public void ResponseWithWrongChecksumIsRefused()
        {
            var builder = TwoFileResponse();
            // Type "2" against a checksum made for Release, and a file size changed from 2048 to
            // 2049, each leave UpdateInformationAvailable false.
            Assert.False(ProductUpdateResponseParserProvider.Create(4, 3, PlainText(builder, "2")).UpdateInformationAvailable);
            Assert.False(ProductUpdateResponseParserProvider.Create(4, 3, PlainText(builder, "1").Replace("\r\n2048\r\n", "\r\n2049\r\n")).UpdateInformationAvailable);
        }

        [Fact]
        public void NoUpdateResponseWithoutUriAndFilesParses()
        {
            // With IncludeFileInformation false and no files, PlainText stops after the type line.
            // The parser then reports an empty URI rather than null, and no files.
            var builder = new ProductUpdateResponseBuilderV4 { Description = "Up to date", IncludeFileInformation = false };
            var parser = ProductUpdateResponseParserProvider.Create(4, 3, PlainText(builder, "1"));
            Assert.True(parser.UpdateInformationAvailable);
            Assert.Equal("Up to date", parser.Description);
            Assert.Equal("", parser.DownloadUri);
            Assert.Empty(parser.FileList);
            Assert.False(parser.HasAvailableFiles);
        }

        [Fact]
        public void RequestUrlCarriesParametersAndReproducibleChecksum()
        {
            var builder = (ProductUpdateRequestBuilderV4)ProductUpdateRequestBuilderProvider.Create(4);
            // The name holds an ampersand and a space, so the URL must show them encoded as %26
            // and +.
            builder.ProductName = "SEMOutlookToolbarSFEXSRV-A&B C";
            builder.LastSeenNumber = 1407379178520576L;
            string url = builder.BuildUpdateRequestUrl();
            Assert.StartsWith("http://update.pellalor.com/Enterprise/Service.axd?Action=QueryUpdate&Lsn=1407379178520576&ProductName=SEMOutlookToolbarSFEXSRV-A%26B+C&Schema=3&UpdateSchema=4&Chk=", url);
            var generateChecksum = typeof(ProductUpdateRequestBuilderProvider).GetMethod("GenerateChecksum", BindingFlags.NonPublic | BindingFlags.Static);
            // Chk is the last parameter, so everything after "&Chk=" must be the 32 uppercase hex
            // digits.
            string chk = url.Substring(url.IndexOf("&Chk=") + 5);
            Assert.Matches("^[0-9A-F]{32}$", chk);
            // The private static GenerateChecksum is called on the finished URL with 3, and it
            // must reproduce the same value.
            Assert.Equal(chk, generateChecksum.Invoke(null, new object[] { url, 3 }));
        }

        [Fact]
        public void RepetitionMatchesCountOrRangeAndRewindsOnFailure()
        {
            // The scanner starts at offset 2, past "xx". Exactly two repeats of "ab" match,
            // leaving the offset at 2 + 4 = 6 with the third "ab" unread.
            var scanner = new StringScanner("xxababab", 2);
            var match = new RepetitionParser<char, string>(new StringParser("ab"), 2).Parse(scanner);
            Assert.Equal("abab", match.Value);
            Assert.Equal(6, scanner.Offset);

            scanner = new StringScanner("ababa");
            // From one to five repeats are allowed: "ababa" yields two, for a length of 4, and the
            // trailing "a" is not consumed.
            match = new RepetitionParser<char, string>(new StringParser("ab"), 1, 5).Parse(scanner);
            Assert.Equal(4, match.Length);
            Assert.Equal(4, scanner.Offset);

            scanner = new StringScanner("xxabab", 2);
            // Three to four repeats are required but only two are present. The failed match
            // reports offset 2, and the scanner is back at 2 even though two repeats had matched.
            match = new RepetitionParser<char, string>(new StringParser("ab"), 3, 4).Parse(scanner);
            Assert.False(match.Success);
            Assert.Equal(2, match.Offset);
            Assert.Equal(2, scanner.Offset);
        }
    }
}
