namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// IScanFilter provides a mechanism for filtering names using a filter value type.
	/// </summary>
	public interface IScanFilter
	{
		/// <summary>
		/// Test a name to see if it 'matches' the filter.
		/// </summary>
		/// <param name="name">The name to test.</param>
		/// <returns>true if the name matches; false if the name doesnt match.</returns>
		bool IsMatch(string name);
	}
}
