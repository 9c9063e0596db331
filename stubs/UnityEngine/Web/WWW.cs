// Stand-in for the engine's legacy UnityEngine.WWW: a UnityWebRequest underneath; a coroutine waits until it is done.
using System;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest _request;

        public WWW(string url)
        {
            _request = UnityWebRequest.Get(url);
            _request.SendWebRequest();
        }

        public string url
        {
            get { return _request.url; }
        }

        public bool isDone
        {
            get { return _request.isDone; }
        }

        public override bool keepWaiting
        {
            get { return !_request.isDone; }
        }

        public string error
        {
            get
            {
                if (!_request.isDone)
                {
                    return null;
                }
                return _request.error;
            }
        }

        public byte[] bytes
        {
            get { return _request.isDone && _request.downloadHandler.data != null ? _request.downloadHandler.data : new byte[0]; }
        }

        public string text
        {
            get { return _request.isDone ? Encoding.UTF8.GetString(bytes) : string.Empty; }
        }

        public Texture2D texture
        {
            get { return new Texture2D(2, 2); }
        }

        // A WAV's clip, its length from the header (channels, rate, sample size and data size); the samples stay unread.
        // Nothing when no WAV came (no RIFF/WAVE header, or no channels or sample size in it).
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            byte[] wav = bytes;
            if (wav.Length < 44 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE"
                || BitConverter.ToInt16(wav, 22) <= 0 || BitConverter.ToInt16(wav, 34) <= 0)
            {
                return null;
            }
            int channels = BitConverter.ToInt16(wav, 22);
            return AudioClip.Create(url, BitConverter.ToInt32(wav, 40) * 8 / BitConverter.ToInt16(wav, 34) / channels, channels, BitConverter.ToInt32(wav, 24), false);
        }

        public static string UnEscapeURL(string s)
        {
            return System.Net.WebUtility.UrlDecode(s);
        }

        public void Dispose()
        {
            _request.Dispose();
        }
    }
}
