/*
 * Abstract contract for the storage operations. ObdeLorStorage both extends it and delegates to an
 * instance of it, and the Android implementation fills it in. Outcomes arrive through delegate
 * callbacks; CheckLink alone returns its result directly.
 */
namespace Assets.Plugins.Common
{
    public abstract class ObdeLorStorageImpl
    {
        public abstract void Init(ObdeLorStorage.OnValid onValid, ObdeLorStorage.OnInvalid onInvalid);

        public abstract void LinkSocial(ObdeLorStorage.SocialNetworks socialNetwork, ObdeLorStorage.OnLink onLink, ObdeLorStorage.OnError onError);
        public abstract void UnlinkSocial(ObdeLorStorage.SocialNetworks socialNetwork);
        public abstract bool CheckLink(ObdeLorStorage.SocialNetworks socialNetwork);

        /// <summary>
        /// Implementations report a result through onUpdate or a failure through onError.
        /// </summary>
        public abstract void UpdatSave(ObdeLorStorage.OnUpdate onUpdate, ObdeLorStorage.OnError onError);
        public abstract void CommitSave(string data, string description, ObdeLorStorage.OnCommit onCommit, ObdeLorStorage.OnConflict onConflict, ObdeLorStorage.OnError onError);
        public abstract void ResolveSave(string data, string description, ObdeLorStorage.OnCommit onCommit, ObdeLorStorage.OnConflict onConflict, ObdeLorStorage.OnError onError);
    }
}
