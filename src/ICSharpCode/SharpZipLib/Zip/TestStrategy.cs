namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Holds the desired handling mode for testing an archive.  Testing can be aborted or continued when an error occurs.
	/// </summary>
	public enum TestStrategy
	{
		/// <summary>
		/// Find the first error only then stop.
		/// </summary>
		FindFirstError,
		
		/// <summary>
		/// Find all possible errors.
		/// </summary>
		/// <remarks>
		/// It can take a very long time to find all errors when this option is enabled.
		/// </remarks>
		FindAllErrors,
	}
}
