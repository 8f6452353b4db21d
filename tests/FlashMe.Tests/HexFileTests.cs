/*
 * Writes Intel HEX lines to a temporary file with a unique name and loads them as a project does,
 * through MemoryMapSettings.FromXml. The tests check where extended linear address records put the
 * data, and how a record with a wrong checksum is handled.
 */
using System;
using System.IO;
using System.Linq;
using FlashMe.Flash_programming;
using Xunit;

namespace FlashMe.Tests
{
    /// <summary>
    /// Intel HEX images as a project loads them: MemoryMapSettings.FromXml parses the named file.
    /// </summary>
    public class HexFileTests : IDisposable
    {
        private readonly string fileName = Path.Combine(Path.GetTempPath(), "image-" + Guid.NewGuid().ToString("N") + ".hex");

        public void Dispose()
        {
            File.Delete(fileName);
        }

        private MemoryMapSettings Load(bool isOptional, params string[] lines)
        {
            File.WriteAllLines(fileName, lines);
            return MemoryMapSettings.FromXml(new MemoryMapSettings.XmlMemoryMapSettings { IsOptional = isOptional, HexFileName = fileName });
        }

        [Fact]
        public void ExtendedLinearAddressRecordMovesTheDataAndAddressesAscend()
        {
            // The first record sets the upper address to 0x0001, so its data lands at 0x10010 to
            // 0x10013. The third resets it to 0, so the seven bytes at offset 0x10 land at 0x10 to
            // 0x16.
            MemoryMap memoryMap = Load(false, ":020000040001F9", ":0400100001020304E2", ":020000040000FA",
                ":07001000484153483A3966EC", ":00000001FF").MemoryMap;

            // Addresses come back ascending, so 0x10 to 0x16 precede 0x10010 to 0x10013 even
            // though those bytes are read later.
            Assert.Equal(Enumerable.Range(0x10, 7).Concat(Enumerable.Range(0x10010, 4)).Select(a => (uint)a), memoryMap.Addresses);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Enumerable.Range(0x10010, 4).Select(a => memoryMap.Get((uint)a)));
            Assert.Equal("9f", memoryMap.GetGitHash());
        }

        [Fact]
        public void RecordWithBadChecksumIsRefusedUnlessTheFileIsOptional()
        {
            // The bytes 04 00 10 00 01 02 03 04 sum to 0x1E, so the valid checksum is 0x100 - 0x1E
            // = 0xE2; E3 is one off.
            string[] lines = { ":0400100001020304E3", ":00000001FF" };

            Assert.Throws<FormatException>(() => Load(false, lines));
            // An optional file with a bad record yields a null map instead of an exception.
            Assert.Null(Load(true, lines).MemoryMap);
        }
    }
}
