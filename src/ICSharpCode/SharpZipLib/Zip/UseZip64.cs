namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Determines whether Zip64 extensions are used when creating an archive.
	/// </summary>
	public enum UseZip64
	{
		/// <summary>
		/// Zip64 extensions are never used where entry size is unknown or exceeding normal limits.
		/// </summary>
		Off,
		/// <summary>
		/// Zip64 extensions are always used.
		/// </summary>
		/// <remarks>This is probably most useful for diagnosing problems or testing.
		/// Use of zip64 on very small archives may cause software that does not understand it to fail.
		/// </remarks>
		On,
		/// <summary>
		/// Determine the use based on the entry sizes involved.
		/// </summary>
		Dynamic,
	}
}
