/*
 * Compresses and decompresses in-memory byte arrays with SharpZipLib: deflate in both directions,
 * and gzip decompression into a UTF-8 string. The gzip path reads in chunks through two static
 * 65536-element buffers that every call shares.
 */
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.IO;
using System.Text;
namespace Compression
{
    public class CompressionUtility
    {
        public static byte[] CompressDeflate(byte[] data)
        {
            using (
            MemoryStream outputStream = new MemoryStream()) {
                using (DeflaterOutputStream compressStream = new DeflaterOutputStream(outputStream)) {
                    compressStream.Write(data, 0, data.Length);
                    // Clearing ownership lets Close flush the final deflate block without closing
                    // outputStream, which is still needed for reading the result back.
                    compressStream.IsStreamOwner = false;
                    compressStream.Close();

                    // Rewinding is needed because writing left the position at the end; the whole
                    // compressed output is then copied out.
                    outputStream.Seek(0, SeekOrigin.Begin);

                    byte[] readData = new byte[outputStream.Length];
                    outputStream.Read(readData, 0, readData.Length);

                    return readData;
                }
            }
        }

        /// <summary>
        /// The caller must know the exact decompressed size, since the result array is allocated at
        /// exactly uncompressedLength bytes.
        /// </summary>
        public static byte[] DecompressDeflate(byte[] bytes, int uncompressedLength)
        {
            var inputStream = new MemoryStream(bytes, false);
            var compressStream = new InflaterInputStream(inputStream);
            var uncompressedBytes = new byte[uncompressedLength];
            compressStream.Read(uncompressedBytes, 0, uncompressedLength);

            return uncompressedBytes;
        }

        static byte[] _dataBuffer = new byte[System.UInt16.MaxValue + 1];
        static char[] _charsBuffer = new char[System.UInt16.MaxValue + 1];

        public static string DecompressGzip(byte[] bytes)
        {
            var inputStream = new MemoryStream(bytes, false);
            var compressStream = new GZipInputStream(inputStream);
            // One decoder lasts the whole loop, so a multi-byte UTF-8 sequence split across two
            // reads is still decoded correctly.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            StringBuilder sb = new StringBuilder();
            long unzippedSize = 0;
            try {
                while (true) {
                    int numUnpacked = compressStream.Read(_dataBuffer, 0, _dataBuffer.Length);
                    // A read of zero marks the end of the decompressed stream.
                    if (numUnpacked == 0)
                        break;
                    unzippedSize += numUnpacked;
                    int numCharUnpacked = decoder.GetChars(_dataBuffer, 0, numUnpacked, _charsBuffer, 0);
                    sb.Append(_charsBuffer, 0, numCharUnpacked);
                }

            }
            catch (GZipException e) {
            }
            compressStream.Close();
            return sb.ToString();
        }
    }
}
