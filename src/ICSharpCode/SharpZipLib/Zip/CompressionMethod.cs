namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Identifies the compression method used for an archive entry.
	/// </summary>
	public enum CompressionMethod
	{
		/// <summary>
		/// The entry is stored (no compression)
		/// </summary>
		Stored	= 0,
		
		/// <summary>
		/// The entry is Deflated
		/// </summary>
		Deflated = 8,
		
		/// <summary>
		/// Deflate64 (Enhanced Deflate not supported)
		/// </summary>
		Deflate64 = 9,

		/// <summary>
		/// The entry was compressed using BZip2
		/// </summary>
		BZip2 = 12,

		/// <summary>
		/// WinZip special for AES encryption, now supported by SharpZipLib.
		/// Using AES encryption/decryption should be entirely transparent to
		/// the users of SharpZipLib.
		/// </summary>
		WinZipAES = 99
#region DocComments
		/* Methods 2 through 7 reserved for prior versions of PKZIP */
		/* Method 8 - The entry is Deflated (specified in RFC1951) */
		/* Method 9 - Enhanced Deflating using Deflate64(tm) */
		/* Method 10 - PKWare Data Compression Library Imploding (old IBM TERSE) */
		/* Method 11 - Reserved by PKWARE */
		/* Method 12 - File is compressed using BZIP2 algorithm */
		/* Method 13 - Reserved by PKWARE */
		/* Method 14 - LZMA (specified in APPNOTE) */
		/* Methods 15 thru 17 - Reserved by PKWARE*/
		/* Method 18 - File is compressed using IBM TERSE (new) */
		/* Method 19 - IBM LZ77 z Architecture (PFS) */
		/* Method 97 - WavPack (OpenSource - http://www.wavpack.com/)*/
		/* Methods 96,98-255 - Unknown / Not applicable */
		/* Method 99 - WinZip AES Encryption Variable Compress - See http://www.winzip.com/aes_info.htm */
		/* Method 255 - Dummy entry - signifies end of archive entries.*/
#endregion
	}
}
