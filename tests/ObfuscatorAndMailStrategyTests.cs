using System.IO;
using System.Linq;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using Xunit;

namespace PellaLor.Exchange.Toolbar.Outlook.Tests
{
    public class ObfuscatorAndMailStrategyTests
    {
        [Fact]
        public void ObfuscatedFileSavesScrambledAndLoadsBackExact()
        {
            // 40 equal bytes followed by 0, 255 and 1, 43 bytes in all, so that both the repeated
            // input and the edge byte values are covered.
            var original = Enumerable.Repeat((byte)'A', 40).Concat(new byte[] { 0, 255, 1 }).ToArray();
            var path = Path.GetTempFileName();
            try
            {
                // A clone is saved, so `original` keeps the bytes FileSave never received and can
                // be compared at the end.
                Assert.True(FileHelper.FileSave(path, (byte[])original.Clone(), true));
                var onDisk = File.ReadAllBytes(path);
                Assert.Equal(original.Length, onDisk.Length);
                Assert.NotEqual(original, onDisk);
                // Equal plain bytes must not give equal obfuscated bytes.
                Assert.NotEqual(onDisk[0], onDisk[16]);

                // The same flag as the save must be passed for the load to undo the scrambling.
                Assert.True(FileHelper.FileLoad(path, out byte[] loaded, true));
                Assert.Equal(original, loaded);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SplitEmailAddressGivesDomainOrEmpty()
        {
            var split = MailStrategy.SplitEmailAddress("john.doe@mail.example.com");
            Assert.False(split.IsEmpty);
            Assert.Equal("john.doe", split.Mailbox);
            Assert.Equal("mail.example.com", split.Domain);

            // A domain without a dot gives an empty result, as does an address without an @.
            Assert.True(MailStrategy.SplitEmailAddress("john.doe@localhost").IsEmpty);
            Assert.True(MailStrategy.SplitEmailAddress("no-at-sign.example.com").IsEmpty);
        }
    }
}
