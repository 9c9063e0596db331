/*
 * Wraps an Android Java auth-info object and reads every property through a JNI call on each
 * access. SocialId casts the returned int to SocialIdentificator, so the Java codes and the enum
 * values must match.
 */
using UnityEngine;

namespace SolteLor
{
	public class MCSAuthInfoAndroidImpl : MCSAuthInfoImpl
	{
		private AndroidJavaObject _javaObject;
		
		public MCSAuthInfoAndroidImpl(AndroidJavaObject authInfo)
		{
			_javaObject = authInfo;
		}

		public override string AccessToken
		{
			get{return _javaObject.Call<string>("accessToken");}
		}

		public override long ExpirationDate 
		{
			get{return _javaObject.Call<long>("expirationDate");}
		}

		public override SocialIdentificator SocialId 
		{
			get{return (SocialIdentificator)_javaObject.Call<int>("socialId");}
		}

		public override string TokenSecret 
		{
			get{return _javaObject.Call<string>("tokenSecret");}
		}

		public AndroidJavaObject ToJavaObject()
		{
			return _javaObject;
		}
	}
}
