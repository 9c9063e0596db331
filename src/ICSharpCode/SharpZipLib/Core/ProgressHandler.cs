using System;

namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Delegate invoked during processing of a file or directory
	/// </summary>
	public delegate void ProgressHandler(object sender, ProgressEventArgs e);
}
