using SBoxTool;
using Xunit;

namespace SBoxTool.Tests
{
    public class StringFormatTests
    {
        [Fact]
        public void ByteToHexStr_ReadsTheCodeOfASlotAsReadIOConfigDoes()
        {
            // Two-byte length 3, two-byte count 5, then the code.
            byte[] slot = { 0x00, 0x03, 0x00, 0x05, 0xA1, 0x0B, 0xC3, 0xFF };
            int length = slot[0] * 256 + slot[1];

            Assert.Equal("A1 0B C3", StringFormat.ByteToHexStr(slot, 4, length));
            Assert.Equal("", StringFormat.ByteToHexStr(slot, 4, 0));
        }
    }
}
