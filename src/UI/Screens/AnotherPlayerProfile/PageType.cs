 
/*
 * Profile pages: Main is 0 and Other is 1.
 */
namespace UI.Screens.AnotherPlayerProfile
{    public enum PageType
	{
		Main = 0,
		Other,
	}

}//namespace UI.Screens.AnotherPlayerProfile
