using System;
using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Facility to enable zip files to be stored in alternate places
	/// other than the file system.
	/// </summary>
	public interface IArchiveStorage
	{
		/// <summary>
		/// Get the <see cref="FileUpdateMode">update mode</see> applicable.
		/// </summary>
		FileUpdateMode UpdateMode
		{
			// Callers read this to choose between temporary output and direct updating, so return
			// a mode consistent with the stream methods below. Dispose is declared here even
			// though this interface does not extend IDisposable.
			get;
		}
		
		/// <summary>
		/// Get an output stream for the store
		/// </summary>
		/// <returns></returns>
		Stream GetTemporaryOutput();
		
		/// <summary>
		/// Convert a temporary output stream to a final stream.
		/// </summary>
		/// <returns></returns>
		Stream ConvertTemporaryToFinal();
		
		/// <summary>
		/// Make a temporary copy of the original stream.
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		Stream MakeTemporaryCopy(Stream stream);
		
		/// <summary>
		/// Return a stream suitable for performing direct updates on the original source.
		/// </summary>
		/// <param name="stream">The current stream.</param>
		/// <returns>A stream suitable for direct updating.</returns>
		/// <remarks>If this is unable to perform direct updates then use <see cref="MakeTemporaryCopy(Stream)"/> instead.</remarks>
		Stream OpenForDirectUpdate(Stream stream);
		
		/// <summary>
		/// Dispose of this instance.
		/// </summary>
		void Dispose();
	}
}
