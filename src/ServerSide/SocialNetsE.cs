 
/*
 * Social networks and login sources, numbered from 0 with Unknown as the default.
 */
namespace ServerSide
{
public enum SocialNetsE
	{
		Unknown,
		Odnoklassniki,
		Twitter,
		GameCenter,
		Facebook,
		iCloud,
		MobileDevice,
		MoiMir,
		GooglePlay
	}

}//namespace ServerSide
