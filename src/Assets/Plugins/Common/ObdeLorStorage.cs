/*
 * Wraps an Android-backed save-and-social-link service behind a delegate-based C# API. Every
 * public call forwards to an implementation object created in the constructor. Results come back
 * later through the delegates passed in, not through return values; CheckLink is the one
 * exception. CommitAndResolveSave chains CommitSave and ResolveSave so that a reported conflict is
 * answered by resolving with the same data.
 */
using UnityEngine;

namespace Assets.Plugins.Common
{
    /// <summary>
    /// Both derives from the abstract implementation contract and holds one. It can therefore stand
    /// wherever an ObdeLorStorageImpl is expected while delegating the real work.
    /// </summary>
    public class ObdeLorStorage : ObdeLorStorageImpl
    {
        /// <summary>
        /// In the shown Android path, these members cross to Java by name through ToString(), so
        /// renaming a member changes the string the Java side receives and parses back.
        /// </summary>
        public enum SocialNetworks
        {
            Facebook = 1,
            VKontakte = 3,
            Odnoklassniki = 5,
            GooglePlus = 6
        }
        private ObdeLorStorageImpl _impl;

        public ObdeLorStorage()
        {
            // The Android implementation is chosen unconditionally, so constructing this on
            // another platform still takes the Android route.
            _impl = new ObdeLorStorageAndroidImpl();
        }

        public override void Init(OnValid onValid, OnInvalid onInvalid)
        {
            _impl.Init(onValid, onInvalid);
        }

        public override void LinkSocial(SocialNetworks socialNetwork, OnLink onLink, OnError onError)
        {
            _impl.LinkSocial(socialNetwork, onLink, onError);
        }

        public override void UnlinkSocial(SocialNetworks socialNetwork)
        {
            _impl.UnlinkSocial(socialNetwork);
        }

        public override bool CheckLink(SocialNetworks socialNetwork)
        {
            return _impl.CheckLink(socialNetwork);
        }

        public override void UpdatSave(OnUpdate onUpdate, OnError onError)
        {
            _impl.UpdatSave(onUpdate, onError);
        }

        public override void CommitSave(string data, string description, OnCommit onCommit, OnConflict onConflict, OnError onError)
        {
            _impl.CommitSave(data, description, onCommit, onConflict, onError);
        }

        public override void ResolveSave(string data, string description, OnCommit onCommit, OnConflict onConflict, OnError onError)
        {
            _impl.ResolveSave(data, description, onCommit, onConflict, onError);
        }

        public void CommitAndResolveSave(string data, string description, OnCommit onCommit, OnError onError)
        {
            // This first value only gives the local a definite assignment, so the lambda below may
            // capture it; it is replaced on the next line.
            OnConflict OnConflict = Debug.LogError;
            // The lambda captures the variable, not its value, so when it runs OnConflict already
            // refers to the lambda itself. A conflict reported by ResolveSave therefore triggers
            // another ResolveSave with the same data, repeating until a commit or an error.
            OnConflict = (value) => ResolveSave(data, description, onCommit, OnConflict, onError);

            CommitSave(data, description, onCommit, OnConflict, onError);
        }

        public delegate void OnValid();
        public delegate void OnInvalid();

        public delegate void OnLink(SocialNetworks socialNetwork);
        public delegate void OnUpdate(string data, string description);
        public delegate void OnCommit();
        public delegate void OnConflict(string description);
        public delegate void OnError(string error);
    }
}
