/*
 * Returns a phrase's text, or an empty string for a null phrase.
 */
namespace ServerData
{
	public static class PhrasesExt
	{
		public static string GetText(this Phrases phrase)
		{
			return phrase == null 
				? string.Empty 
				: phrase.Text;
		}
	}
}
