/*
 * Bridges the storage contract to a Java object taken from the current Unity activity. Each call
 * passes plain strings plus an AndroidJavaProxy that implements a Java callback interface. When
 * Java calls a proxy method, the proxy does not call the user's delegate directly. Instead it
 * wraps that call in a one-step IEnumerator and hands it to the DoOnMainThread singleton. Enum
 * values travel as their names and come back through Enum.Parse.
 */
using SolteLor;
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Plugins.Common
{
    public class ObdeLorStorageAndroidImpl : ObdeLorStorageImpl
    {
        private AndroidJavaObject _storage;
        public ObdeLorStorageAndroidImpl()
        {
            // Requires the running activity to expose a getStorage method; the returned Java
            // object is kept for all later calls.
            AndroidJavaClass clsUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = clsUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            _storage = activity.Call<AndroidJavaObject>("getStorage");
        }

        public override void Init(ObdeLorStorage.OnValid onValid, ObdeLorStorage.OnInvalid onInvalid)
        {
            _storage.Call("init", new ProxyInitCallback(onValid, onInvalid));
        }

        public override void LinkSocial(ObdeLorStorage.SocialNetworks socialNetwork, ObdeLorStorage.OnLink onLink, ObdeLorStorage.OnError onError)
        {
            // Sends the enum member name, not its numeric value; for example,
            // SocialNetworks.VKontakte is sent as "VKontakte".
            _storage.Call("linkSocial", socialNetwork.ToString(), new ProxyLinkCallback(onLink, onError));
        }

        public override void UnlinkSocial(ObdeLorStorage.SocialNetworks socialNetwork)
        {
            _storage.Call("unlinkSocial", socialNetwork.ToString());
        }

        public override bool CheckLink(ObdeLorStorage.SocialNetworks socialNetwork)
        {
            // The only synchronous call: it blocks on the Java method and returns its boolean
            // directly, with no callback.
            return _storage.Call<bool>("checkLink", socialNetwork.ToString());
        }

        public override void UpdatSave(ObdeLorStorage.OnUpdate onUpdate, ObdeLorStorage.OnError onError)
        {
            _storage.Call("updateSave", new ProxyUpdateCallback(onUpdate, onError));
        }

        public override void CommitSave(string data, string description, ObdeLorStorage.OnCommit onCommit, ObdeLorStorage.OnConflict onConflict, ObdeLorStorage.OnError onError)
        {
            // Commit and resolve share one proxy type, so both can report commit, conflict or
            // error through the same three delegates.
            _storage.Call("commitSave", data, description, new ProxyCommitCallback(onCommit, onConflict, onError));
        }

        public override void ResolveSave(string data, string description, ObdeLorStorage.OnCommit onCommit, ObdeLorStorage.OnConflict onConflict, ObdeLorStorage.OnError onError)
        {
            _storage.Call("resolveSave", data, description, new ProxyCommitCallback(onCommit, onConflict, onError));
        }
    }

    /// <summary>
    /// Each public lower-case method must match, by name and signature, a method of the Java
    /// interface given to the base constructor, because AndroidJavaProxy dispatches incoming Java
    /// calls by name.
    /// </summary>
    class ProxyCommitCallback : AndroidJavaProxy
    {
        ObdeLorStorage.OnCommit _onCommit;
        ObdeLorStorage.OnConflict _onConflict;
        ObdeLorStorage.OnError _onError;

        public ProxyCommitCallback(ObdeLorStorage.OnCommit onCommit, ObdeLorStorage.OnConflict onConflict, ObdeLorStorage.OnError onError)
                : base("com.my.evolution.ObdeLorStorage$CommitCallback")
        {
            _onCommit = onCommit;
            _onConflict = onConflict;
            _onError = onError;
        }

        public void onCommit()
        {
            // Defers the delegate to the DoOnMainThread helper instead of running it on the thread
            // that Java used to call the proxy.
            Singleton<Network.DoOnMainThread>.Instance.Invoke(OnCommit());
        }

        public void onConflict(string description)
        {
            Singleton<Network.DoOnMainThread>.Instance.Invoke(OnConflict(description));
        }

        public void onError(string error)
        {
            Singleton<Network.DoOnMainThread>.Instance.Invoke(OnError(error));
        }

        /// <summary>
        /// The wrapped delegate runs on the first step of the enumerator; the single yield then
        /// ends it. A null delegate throws at that point rather than when the proxy is built.
        /// </summary>
        private IEnumerator OnCommit()
        {
            _onCommit();
            yield return null;
        }

        private IEnumerator OnConflict(string description)
        {
            _onConflict(description);
            yield return null;
        }

        private IEnumerator OnError(string error)
        {
            _onError(error);
            yield return null;
        }
    }

    class ProxyInitCallback : AndroidJavaProxy
    {
        ObdeLorStorage.OnValid _onValid;
        ObdeLorStorage.OnInvalid _onInvalid;

        public ProxyInitCallback(ObdeLorStorage.OnValid onValid, ObdeLorStorage.OnInvalid onInvalid)
            : base("com.my.evolution.ObdeLorStorage$InitCallback")
        {
            _onValid = onValid;
            _onInvalid = onInvalid;
        }

        public void onValid()
        {
            Singleton<Network.DoOnMainThread>.Instance.Invoke(OnValid());
        }
        public void onInvalid()
        {
            Singleton<Network.DoOnMainThread>.Instance.Invoke(OnInvalid());
        }

        /// <summary>
        /// Same one-step pattern as the commit callbacks: the delegate is called when the
        /// enumerator is first advanced.
        /// </summary>
        private IEnumerator OnValid()
        {
            _onValid();
            yield return null;
        }

        private IEnumerator OnInvalid()
        {
            _onInvalid();
            yield return null;
        }
    }

    class ProxyLinkCallback : AndroidJavaProxy
    {
        ObdeLorStorage.OnLink _onLink;
        ObdeLorStorage.OnError _onError;

        public ProxyLinkCallback(ObdeLorStorage.OnLink onLink, ObdeLorStorage.OnError onError)
                : base("com.my.evolution.ObdeLorStorage$LinkCallback")
        {
            _onLink = onLink;
            _onError = onError;
        }

        public void onLink(string socialNetwork)
        {
            Singleton<Network.DoOnMainThread>.Instance.Invoke(OnLink(socialNetwork));
        }
        public void onError(string error)
        {
            Singleton<Network.DoOnMainThread>.Instance.Invoke(OnError(error));
        }

        private IEnumerator OnLink(string socialNetwork)
        {
            // Enum.Parse throws ArgumentException if the Java side sends a name that matches no
            // SocialNetworks member. It also accepts a numeric string such as "3".
            _onLink((ObdeLorStorage.SocialNetworks)Enum.Parse(typeof(ObdeLorStorage.SocialNetworks), socialNetwork));
            yield return null;
        }

        private IEnumerator OnError(string error)
        {
            _onError(error);
            yield return null;
        }
    }

    class ProxyUpdateCallback : AndroidJavaProxy
    {
        ObdeLorStorage.OnUpdate _onUpdate;
        ObdeLorStorage.OnError _onError;

        public ProxyUpdateCallback(ObdeLorStorage.OnUpdate onUpdate, ObdeLorStorage.OnError onError)
                : base("com.my.evolution.ObdeLorStorage$UpdateCallback")
        {
            _onUpdate = onUpdate;
            _onError = onError;
        }

        public void onUpdate(string data, string description)
        {
            Singleton<Network.DoOnMainThread>.Instance.Invoke(OnUpdate(data, description));
        }

        public void onError(string error)
        {
            Singleton<Network.DoOnMainThread>.Instance.Invoke(OnError(error));
        }

        /// <summary>
        /// Passes the data and description strings from Java through unchanged.
        /// </summary>
        private IEnumerator OnUpdate(string data, string description)
        {
            _onUpdate(data, description);
            yield return null;
        }

        private IEnumerator OnError(string error)
        {
            _onError(error);
            yield return null;
        }
    }
}
