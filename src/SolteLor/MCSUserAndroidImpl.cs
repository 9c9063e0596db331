/*
 * Exposes a Java MCSUser object to C# as an MCSUserImpl. Each property getter makes a fresh JNI
 * call on every read, so values follow the Java object's current state and nothing is cached. The
 * object is either created for a given social network id or adopted from Java. ToJavaObject hands
 * back that same object for use in other Java calls.
 */
using UnityEngine;

namespace SolteLor
{
    public class MCSUserAndroidImpl : MCSUserImpl
    {
        /// <summary>
        /// Protected, so subclasses work on the same Java object.
        /// </summary>
        protected AndroidJavaObject _javaObject;

        public MCSUserAndroidImpl(int socialId)
        {
            _javaObject = new AndroidJavaObject("com.my.soltelor.MCSUser", socialId);
        }

        public MCSUserAndroidImpl(AndroidJavaObject javaObject)
        {
            this._javaObject = javaObject;
        }

        public override SocialIdentificator Socialid
        {
            get
            {
                // The Java int is cast directly to the enum; values outside it pass through
                // unchecked.
                return (SocialIdentificator)_javaObject.Call<int>("socialId");
            }
        }

        public override string UserId
        {
            get
            {
                return _javaObject.Call<string>("userId");
            }
        }

        public override int Age
        {
            get
            {
                return _javaObject.Call<int>("age");
            }
        }

        public override MCSDate BirthDate
        {
            get
            {
                // Each read wraps a new MCSDate around the Java date returned by this call.
                AndroidJavaObject date = _javaObject.Call<AndroidJavaObject>("birthDate");
                return new MCSDate(new MCSDateAndroidImpl(date));
            }
        }

        public override string Nick
        {
            get
            {
                return _javaObject.Call<string>("nick");
            }
        }

        public override string FirstName
        {
            get
            {
                return _javaObject.Call<string>("firstName");
            }
        }

        public override string LastName
        {
            get
            {
                return _javaObject.Call<string>("lastName");
            }
        }

        public override string MiddleName
        {
            get
            {
                return _javaObject.Call<string>("middleName");
            }
        }

        public override string FullName
        {
            get
            {
                return _javaObject.Call<string>("fullName");
            }
        }

        public override string Gender
        {
            get
            {
                return _javaObject.Call<string>("gender");
            }
        }

        public override string Location
        {
            get
            {
                return _javaObject.Call<string>("location");
            }
        }

        public override string GetAvatarUrl(int width, int height)
        {
            return _javaObject.Call<string>("getAvatarUrl", width, height);
        }

        public override void LoadAvatar(int width, int height, MCSGoogleGamesUser.LoadAvatarCallback onLoaded)
        {
            // The proxy turns the Java drawable into a Texture2D and passes it to onLoaded, as
            // ProxyLoadAvatarCallback shows.
            _javaObject.Call("loadAvatar", width, height, new ProxyLoadAvatarCallback(onLoaded));
        }

        /// <summary>
        /// Returns the wrapped reference itself, so Java calls that receive it see the same object
        /// this wrapper reads.
        /// </summary>
        public AndroidJavaObject ToJavaObject()
        {
            return _javaObject;
        }
    }
}
