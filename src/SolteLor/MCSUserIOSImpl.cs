using System;
#if UNITY_IOS
using System.Collections;
using System.Collections.Generic;
using SolteLor.MiniJSON;
using Network;
using SolteLor;
using UnityEngine;
using UnityEngine.Networking;

namespace SolteLor {
    internal class MCSUserIOSImpl : MCSUserImpl {

        private long _socialid;

        private String _userId;

        private long _age;

        private MCSDate _birthDate;

        private String _nick;

        private String _firstName;

        private String _lastName;

        private String _middleName;

        private String _fullName;

        private String _gender;

        private String _location;

        private String _avatarUrl;

        public MCSUserIOSImpl(int socialId) {
            _socialid = socialId;
        }

        public MCSUserIOSImpl(string userJson) {
            Debug.Log(userJson);
            var user = Json.Deserialize(userJson) as Dictionary<String, object>;
            Debug.Log(user["socialId"]);
            _socialid = (long) user["socialId"];
            _userId = (String) user["userId"];
            _age =  (long) user["age"];
            _birthDate = new MCSDate(new MCSDateIOSImpl((string) user["birthdate"]));
            _nick = (string) user["nick"];
            _firstName =  (string) user["firstName"];
            _lastName =   (string) user["lastName"];
            _middleName =  (string) user["middleName"];
            _fullName =  (string) user["fullName"];
            _gender = (string) user["gender"];
            _location = (string) user["location"];
            _avatarUrl = (string) user["avatarUrl"];
        }

        public override SocialIdentificator Socialid {
            get{
                return (SocialIdentificator) _socialid;
            }
        }

        public override string UserId {
            get{
                return _userId;
            }
        }

        public override int Age {
            get{
                return (int) _age;
            }
        }

        public override MCSDate BirthDate {
            get{
                return _birthDate;
            }
        }

        public override string Nick {
            get{
                return _nick;
            }
        }

        public override string FirstName {
            get{
                return _firstName;
            }
        }
        public override string LastName {
            get{
                return _lastName;
            }
        }
        public override string MiddleName {
            get{
                return _middleName;
            }
        }
        public override string FullName {
            get{
                return _fullName;
            }
        }

        public override string Gender {
            get{
                return _gender;
            }
        }

        public override string Location {
            get{
                return _location;
            }
        }

        public override string GetAvatarUrl(int width, int height) {
            return _avatarUrl;
        }

        public override void LoadAvatar(int width, int height, MCSGoogleGamesUser.LoadAvatarCallback onLoaded) {
            Singleton<DoOnMainThread>.Instance.StartCoroutine(OnLoad(onLoaded));
        }

        IEnumerator OnLoad(MCSGoogleGamesUser.LoadAvatarCallback onLoaded) {
            using (var www = new WWW(_avatarUrl)) {
                yield return www;
                var avatar = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                www.LoadImageIntoTexture(avatar);
                onLoaded(avatar);
            }
        }
    }
}
#endif
