/*
 * Gzip-compresses byte arrays and UTF-8 text, and decompresses gzip data back to bytes or to UTF-8
 * text, using SharpZipLib streams over in-memory buffers. The compress methods write through a
 * GZipOutputStream into a MemoryStream, close the gzip stream so its trailer is written, and then
 * copy the whole memory stream out; Compress2 also Base64-encodes the result. The decompress
 * methods read in 64 KB chunks until a read returns zero or a GZipException stops them, and they
 * keep whatever was read before that point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;

namespace Compression
{
	public class Utility
	{

		private static byte[] _dataBuffer = new byte[64 * 1024];	// data (to/from) buffer, static var to reduce GC
		private static char[] _charsBuffer = new char[64 * 1024];	// char buffer for transform

		public static byte[] Compress(byte[] buffer)
		{
			MemoryStream ms = new MemoryStream();
			GZipOutputStream gzs = new GZipOutputStream(ms);
			gzs.Write(buffer, 0, buffer.Length);
			// Cleared before Close so that closing the gzip stream finishes the gzip data without
			// also closing ms, which is still read below.
			gzs.IsStreamOwner = false;
			gzs.Close();
			ms.Seek(0, SeekOrigin.Begin);
			byte[] compressed = new byte[ms.Length];
			ms.Read(compressed, 0, compressed.Length);
			return compressed;
		}

		public static string Compress2(string text)
		{
			byte[] buffer = Encoding.UTF8.GetBytes(text);
			MemoryStream ms = new MemoryStream();
			GZipOutputStream gzs = new GZipOutputStream(ms);
			gzs.Write(buffer, 0, buffer.Length);
			gzs.IsStreamOwner = false;
			gzs.Close();
			ms.Seek(0, SeekOrigin.Begin);
			byte[] compressed = new byte[ms.Length];
			ms.Read(compressed, 0, compressed.Length);
			return Convert.ToBase64String(compressed);
		}

		public static List<byte> DecompressToBytes(byte[] bytes)
		{
			
			var dataBuffer = new byte[64 * 1024];
			var membuffer = new List<byte>();
			// Make a stream
			using (var ms = new MemoryStream(bytes, false))
			{
				// add GZip
				using (var gzs = new GZipInputStream(ms))
				{
					while (true)
					{
						var size = 0;
						try
						{
							size = gzs.Read(dataBuffer, 0, dataBuffer.Length);
						}
						catch (GZipException)
						{
							break;
						}
						if (size == 0) break;
						for (var i = 0; i < size; i++)
							membuffer.Add(dataBuffer[i]);
					}
				}
			}
			return membuffer;
		}

		public static string Decompress (byte[] bytes)
		{
			var ms = new MemoryStream(bytes, false);
			var gzs = new GZipInputStream(ms);
			//get chars out of our byte array -#UTF8 special cased
			var decoder = Encoding.UTF8.GetDecoder();
			var sb = new StringBuilder();
			long totalReadSize = 0;

			try {
				while (true) {
					int readSize = gzs.Read(_dataBuffer, 0, _dataBuffer.Length);
					if (readSize == 0)
						break;
					totalReadSize += readSize;
					// The one decoder instance keeps its state across chunks, so a multi-byte
					// UTF-8 sequence that is split at a 64 KB boundary is still decoded as one
					// character.
					int chars = decoder.GetChars(_dataBuffer, 0, readSize, _charsBuffer, 0);
					sb.Append(_charsBuffer, 0, chars);
				}
			}
			catch (GZipException) {
			}

			gzs.Close();

			return sb.ToString();
		}
	}
}
