namespace ICSharpCode.SharpZipLib.Tar
{
	/// <summary>
	/// A delegate invoked during extraction operations.
	/// </summary>
	public delegate void ProgressMessageHandler(TarArchive archive, TarEntry entry, string message);
}
