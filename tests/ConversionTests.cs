/*
 * Checks how dotted version strings pack into a long and back, and how byte arrays turn into hex
 * text, through Conversion's static methods.
 */
using PellaLor.Common;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void VersionNumberRoundTripsThroughFourSixteenBitParts()
        {
            long value = Conversion.ConvertVersionNumberToLong("5.0.0.4");
            // Each dotted part takes 16 bits with the first part highest, so 5 fills the top field
            // and 4 the lowest.
            Assert.Equal(0x0005000000000004L, value);
            Assert.Equal("5.0.0.4", Conversion.ConvertLongToVersionNumber(value));
            // A two-part string fills only the lowest fields (1 * 65536 + 2 = 65538); zero reads
            // back as "0", and 65535 on top sets the long's sign bit yet still round-trips.
            Assert.Equal(65538L, Conversion.ConvertVersionNumberToLong("1.2"));
            Assert.Equal("0", Conversion.ConvertLongToVersionNumber(0));
            Assert.Equal("65535.1.2.3", Conversion.ConvertLongToVersionNumber(Conversion.ConvertVersionNumberToLong("65535.1.2.3")));
        }

        [Fact]
        public void HexStringIsUppercaseHighNibbleFirst()
        {
            Assert.Equal("0AFF", Conversion.ConvertToHexString(new byte[] { 0x0A, 0xFF }));
            // The count argument limits the output to the first bytes: one byte gives "0A".
            Assert.Equal("0A", Conversion.ConvertToHexString(new byte[] { 0x0A, 0xFF }, 1));
        }
    }
}
