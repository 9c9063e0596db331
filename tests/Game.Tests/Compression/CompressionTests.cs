/*
 * Round-trips bytes through deflate and gzip. It checks that highly repeated data shrinks and that
 * text decodes unchanged.
 */
using System.Text;
using Compression;
using Xunit;

namespace Game.Tests.Compression
{
    public class CompressionTests
    {
        [Fact]
        public void DeflateRoundTripRestoresTheBytes()
        {
            var data = Encoding.UTF8.GetBytes(new string('a', 5000) + "tail");
            var packed = CompressionUtility.CompressDeflate(data);
            // 5000 repeated 'a' plus "tail" is 5004 bytes, which deflate must pack into fewer.
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, CompressionUtility.DecompressDeflate(packed, data.Length));
        }

        [Fact]
        public void GzipDecompressKeepsMultiByteCharactersAcrossChunks()
        {
            // The two UTF-8 bytes of é land at offsets 65535 and 65536, one on each side of a
            // 65536-byte boundary.
            var text = new string('x', 65535) + "\u00e9\u4e2d" + new string('y', 100);
            Assert.Equal(text, CompressionUtility.DecompressGzip(Utility.Compress(Encoding.UTF8.GetBytes(text))));
        }
    }
}
