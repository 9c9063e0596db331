namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Delegate invoked during testing to report the current status and messages.
	/// </summary>
	public delegate void ZipTestResultHandler(TestStatus status, string message);
}
