/*
 * Works in two stages that share only a Color32 array and its width and height. The Java-called
 * stage renders the drawable onto a bitmap of the drawable's intrinsic size and reads it back into
 * a bottom-up array. BuildAvatar, run through DoOnMainThread, creates the texture from that array,
 * or passes null when the array is missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SolteLor
{
    /// <summary>
    /// Renders the Java avatar drawable into a bitmap, copies its pixels, then builds the Texture2D
    /// and hands it over on the main thread.
    /// </summary>
    class ProxyLoadAvatarCallback : AndroidJavaProxy
    {
        private MCSGoogleGamesUser.LoadAvatarCallback _onLoaded;

        public ProxyLoadAvatarCallback(MCSGoogleGamesUser.LoadAvatarCallback onLoaded) : base("com.my.soltelor.MCSGoogleGamesUser$LoadAvatarCallback")
        {
            this._onLoaded = onLoaded;
        }

        public void onLoaded(AndroidJavaObject avatarDrawable)
        {
            // The bitmap takes the drawable's own intrinsic size.
            int imageWidth = avatarDrawable.Call<int>("getIntrinsicWidth");
            int imageHeight = avatarDrawable.Call<int>("getIntrinsicHeight");
            AndroidJavaObject imageBitmap = JavaObjectFactory.CreateBitmap(imageWidth, imageHeight);
            AndroidJavaObject canvas = new AndroidJavaObject("android.graphics.Canvas",imageBitmap);
            int width = canvas.Call<int>("getWidth");
            int height = canvas.Call<int>("getHeight");
            // Setting the bounds to the full canvas makes draw cover every pixel of the bitmap.
            avatarDrawable.Call("setBounds",0, 0 , width , height );
            avatarDrawable.Call("draw", canvas);
            Color32[] pixels = null;
            if(imageBitmap!=null)
            {
                pixels = new Color32[imageWidth * imageHeight];
                for (int i = 0; i < imageWidth; i++)
                {
                    for (int j = 0; j < imageHeight; j++)
                    {
                        int p = imageBitmap.Call<int>("getPixel", i, j);
                        Color32 pixel = new Color32();
                        pixel.a = (byte)(p >> 24);
                        pixel.r = (byte)(p >> 16);
                        pixel.g = (byte)(p >> 8);
                        pixel.b = (byte)(p);
                        // SetPixels32 expects rows from bottom to top, so bitmap row j goes to row
                        // imageHeight - 1 - j; with width 3 and height 2, pixel (1, 0) lands at
                        // index (2 - 1 - 0) * 3 + 1 = 4.
                        pixels[(imageHeight - 1 - j) * imageWidth + i] = pixel;
                    }
                }
                // Pixels are read on the Java calling thread; the texture is built on the main
                // thread.
            }
            Singleton<Network.DoOnMainThread>.Instance.Invoke(this.BuildAvatar(pixels, imageWidth, imageHeight));
        }

        private IEnumerator BuildAvatar(Color32[] pixels, int width, int height)
        {
            Texture2D image = null;
            // A null array gives a null texture, and onLoaded is still called with it.
            if (pixels != null)
            {
                image = new Texture2D(width, height);
                image.SetPixels32(pixels);
                // Apply commits the pixels set above to the texture.
                image.Apply();
            }
            _onLoaded(image);
            yield return null;
        }
    }
}
