namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Whether to test individual entries subsequent to header/descriptor checking.
	/// </summary>
	public enum TestOperation
	{
		/// <summary>
		/// (Re)Initialise testing procedures
		/// </summary>
		Initialising,
		
		/// <summary>
		/// Test the header of the current entry
		/// </summary>
		EntryHeader,

		/// <summary>
		/// Test operation is concerned with data in an entry
		/// </summary>
		EntryData,
		
		/// <summary>
		/// Test operation is concerned with completion of entrytesting
		/// </summary>
		EntryComplete,
		
		/// <summary>
		/// Test operation is concerned with miscellaneous / other tests
		/// </summary>
		MiscellaneousTests,
		
		/// <summary>
		/// Test operation is finished
		/// </summary>
		Complete,
	}
}
