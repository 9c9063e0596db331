#if UNITY_EDITOR
using Assets.Scripts.Common;
using SolteLor;
using UnityEngine;

namespace SolteLor {
    internal class MCSAuthInfoEditorImpl : MCSAuthInfoImpl {

        public MCSAuthInfoEditorImpl(string json) {
        }

        public override string ToString() {
            return "MCSAuthInfoEditorImpl [ " +
            Utils.F("AccessToken: {0}, ", AccessToken) +
            Utils.F("ExpirationDate: {0}, ", ExpirationDate) +
            Utils.F("SocialId: {0}, ", SocialId) +
            Utils.F("TokenSecret: {0} ]", TokenSecret);
        }

        private string _accessToken = "Editor";
        public override string AccessToken {
            get{
                return _accessToken;
            }
        }

        private long _expirationDate;
        public override long ExpirationDate {
            get{
                return _expirationDate;
            }
        }

        private SocialIdentificator _socialId;
        public override SocialIdentificator SocialId {
            get{
                return _socialId;
            }
        }

        private string _tokenSecret = "Editor";
        public override string TokenSecret {
            get{
                return _tokenSecret;
            }
        }
    }
}
#endif
