namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Delegate invoked when a file has been processed.
	/// </summary>
	public delegate void CompletedFileHandler(object sender, ScanEventArgs e);
}
