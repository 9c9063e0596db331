/*
 * Declares a factory that builds ITaggedData from a short tag and a byte range.
 */
namespace ICSharpCode.SharpZipLib.Zip
{
	interface ITaggedDataFactory
	{
		/// <summary>
		/// Only count bytes starting at offset in data form the input, so data may hold more than
		/// one record.
		/// </summary>
		ITaggedData Create(short tag, byte[] data, int offset, int count);
	}
}
