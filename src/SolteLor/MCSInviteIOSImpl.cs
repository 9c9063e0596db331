using System;
#if UNITY_IOS
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SolteLor.MiniJSON;
using UnityEngine;

namespace SolteLor {
    
    internal class MCSInviteIOSImpl : MCSInviteImpl {

        private List<string> _invitedUserIds = new List<string>();

        private List<string> _userIdsToInvite = new List<string>();

        private String _data;

        private bool _frictionless;

        private String _message;

        public MCSInviteIOSImpl() {}

        public override String InvitedId {
            get {
                return null;
            }
        }

        public override SocialIdentificator SocialId {
            get {
                return SocialIdentificator.FACEBOOK;
            }
        }

        public override List<string> GetInvitedUserIds() {
            return _invitedUserIds;
        }

        public override List<string> GetUserIdsToInvite() {
            return _userIdsToInvite;
        }   

        public override void SetUserIdsToInvite(List<string> ids) {
            _userIdsToInvite.Clear();
            _userIdsToInvite.AddRange(ids);
        }


        public override void SetUsersToInvite(List<MCSUser> users) {
            _userIdsToInvite.Clear();
            for (int i = 0; i < users.Count; i++) {
                _userIdsToInvite.Add(users[i].UserId);
            }
        }
    
        public override void Sync(MCSInvite invite) {
            invite.Data = _data;
            invite.Frictionless = _frictionless;
            invite.Message = _message;
        }

        public static string ToJson(MCSInvite invite) {
            var json = new Dictionary<string, object>();
            json["data"] = invite.Data;
            json["frictionless"] = invite.Frictionless;
            json["message"] = invite.Message;
            json["userIdsToInvite"] = invite.GetUserIdsToInvite().ToArray();
            return Json.Serialize(json);
        }
    }
}
#endif
