using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines a contract for dynamic data sources when updating zips.
	/// </summary>
	public interface IDynamicDataSource
	{
		/// <summary>
		/// Get a data source at the given position.
		/// </summary>
		/// <remarks>Applications can reposition the stream
		/// when updating.  Positioning information is
		/// passed in via <see cref="ZipEntry"/> and
		/// must be thoroughly understood.  Unexpected errors can produce invalid
		/// or unusable zip archives.</remarks>
		/// <param name="entry">The entry being added or updated.</param>
		/// <param name="name">The name passed.</param>
		/// <returns>Returns a <see cref="Stream"/> providing data
		/// for this entry or null if there is no source available
		/// at the specified position.</returns>
		Stream GetSource(ZipEntry entry, string name);
	}
}
