using System;
#if UNITY_IOS
using System.Collections.Generic;
using SolteLor.MiniJSON;
using UnityEngine;

namespace SolteLor {
    
    internal class MCSPostIOSImpl : MCSPostImpl {

        public MCSPostIOSImpl() {}

        private string _postId = string.Empty;
        public override string PostId {
            get{
                return _postId;
            }
        }

        private long _socialId;
        public override SocialIdentificator SocialId {
            get{
                return (SocialIdentificator) _socialId;
            }
        }
    
        private string _caption = string.Empty;

        private String _description = string.Empty;

        private Texture2D _image;

        private string _imageURL = string.Empty;

        private string _link = string.Empty;
    
        private string _message = string.Empty;

        private string _name = string.Empty;

        public override void Sync(MCSPost post) {
            post.Caption = _caption;
            post.Description = _description;
            post.Image = _image;
            post.ImageURL = _imageURL;
            post.Link = _link;
            post.Message = _message;
            post.Name = _name;
        }

        public static string ToJson(MCSPost post) {
            var postJson = new Dictionary<string, object>();
            postJson["socialId"] = post.SocialId;
            postJson["postId"] = post.PostId;
            postJson["caption"] = post.Caption;
            postJson["description"] = post.Description;
            postJson["image"] = string.Empty;
            postJson["imageURL"] = post.ImageURL;
            postJson["link"] = post.Link;
            postJson["message"] = post.Message;
            postJson["name"] = post.Name;
            return Json.Serialize(postJson);
        }
    }
}
#endif
