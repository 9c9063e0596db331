/*
 * Bridges a C# MCSPost and a Java MCSPost object through JNI. Text fields are copied one to one in
 * both directions: Sync copies the Java fields into the C# post, and ToJavaObject copies them back
 * and returns the wrapped Java object for sending. The image is converted pixel by pixel between
 * an Android bitmap and a Unity Texture2D, unpacking or packing 32-bit ARGB ints and flipping the
 * row order in each direction.
 */
using UnityEngine;

namespace SolteLor
{
    class MCSPostAndroidImpl : MCSPostImpl
    {
        AndroidJavaObject _javaObject;

        public MCSPostAndroidImpl()
        {
            _javaObject = new AndroidJavaObject("com.my.soltelor.MCSPost");
        }

        public MCSPostAndroidImpl(AndroidJavaObject javaObject)
        {
            _javaObject = javaObject;
        }

        public override string PostId
        {
            get
            {
                return _javaObject.Call<string>("postId");
            }
        }

        public override SocialIdentificator SocialId
        {
            get
            {
                // The Java int is cast straight to the enum with no range check, so an unknown
                // value passes through as an undefined member.
                return (SocialIdentificator)_javaObject.Call<int>("socialId");
            }
        }

        public override void Sync(MCSPost post)
        {
            post.Caption = _javaObject.Get<string>("caption");
            post.Description = _javaObject.Get<string>("description");
            post.ImageURL = _javaObject.Get<string>("imageURL");
            post.Link = _javaObject.Get<string>("link");
            post.Message = _javaObject.Get<string>("message");
            post.Name = _javaObject.Get<string>("name");
			AndroidJavaObject bitmap = _javaObject.Get<AndroidJavaObject>("image");
			// With no Java image, the C# Image is left as it was.
			if (bitmap != null) {
				int width = bitmap.Call<int>("getWidth");
				int height = bitmap.Call<int>("getHeight");
				post.Image = new Texture2D (width, height);
				for (int i = 0; i < width; i++) {
					for (int j = 0; j < height; j++) {
						// Each getPixel is a separate JNI call, so a 100 by 100 image costs 10000
						// round trips.
						int p = bitmap.Call<int> ("getPixel", i, j);
						Color32 pixel = new Color32();
						// Each shift moves one channel to the low byte and the cast keeps only
						// that byte; for p = 0x80FF4020 this gives a = 0x80, r = 0xFF, g = 0x40, b
						// = 0x20.
						pixel.a = (byte)(p >> 24);
						pixel.r = (byte)(p >> 16);
						pixel.g = (byte)(p >> 8);
						pixel.b = (byte)(p);
						// Bitmap rows count from the top and texture rows from the bottom, so the
						// row index j is flipped.
						post.Image.SetPixel (i, height - 1 - j, pixel);
					}
				}
				// Apply commits all the SetPixel changes to the texture; without it the texture
				// keeps its initial contents.
				post.Image.Apply ();
			}
        }

        public AndroidJavaObject ToJavaObject(MCSPost post)
        {
            _javaObject.Set<string>("caption", post.Caption);
            _javaObject.Set<string>("description", post.Description);
            _javaObject.Set<string>("imageURL", post.ImageURL);
            _javaObject.Set<string>("link", post.Link);
            _javaObject.Set<string>("message", post.Message);
            _javaObject.Set<string>("name", post.Name);
            // Without an image the Java image field is not touched, so any bitmap set earlier
            // stays in place.
            if (post.Image != null)
            {
                int width = post.Image.width;
                int height = post.Image.height;
				AndroidJavaObject bitmap = JavaObjectFactory.CreateBitmap(width, height);
				for (int i = 0; i < width; i++) {
					for (int j = 0; j < height; j++) {
						Color32 pixel = post.Image.GetPixel (i, j);
						// Packs the channels into one ARGB int, the reverse of the unpacking in
						// Sync, and writes texture row j to bitmap row height - 1 - j, so with
						// height 4 row 0 lands on row 3.
						int p = (pixel.a << 24) | (pixel.r << 16) | (pixel.g << 8) | (pixel.b);
						post.Image.SetPixel (i, j, pixel);
						bitmap.Call ("setPixel", i, height - 1 - j, p);
					}
				}
                _javaObject.Set<AndroidJavaObject>("image", bitmap);
            }
            return _javaObject;
        }

        public override string ToString()
        {
            if (_javaObject == null) return string.Empty;
            return _javaObject.Call<string>("toString");
        }
    }
}
