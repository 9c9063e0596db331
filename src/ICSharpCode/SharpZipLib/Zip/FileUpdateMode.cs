namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines how archive files are written when they are updated.
	/// </summary>
	public enum FileUpdateMode 
	{
		/// <summary>
		/// Use a temporary file when updating.
		/// </summary>
		Safe,

		/// <summary>
		/// Perform direct updating of files.
		/// </summary>
		Direct,
	}
}
