namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Delegate invoked when a directory is processed.
	/// </summary>
	public delegate void ProcessDirectoryHandler(object sender, DirectoryEventArgs e);
}
