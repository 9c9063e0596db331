/*
 * Holds one avatar entry built from a server data dictionary. It keeps the owning Storage, can
 * load the avatar's sprite, and decides whether a given user has unlocked it.
 */
using System.Collections.Generic;
using static Assets.Scripts.Common.JsonUtils;
using UnityEngine;

namespace ServerData
{

    public class Avatars : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;
        public readonly string Image;
        public List<RestrictionType> Restrictions; //что бы открыть
        public readonly bool AvailOnStart; //можно ли иконку выбрать на старте
        public readonly int Order; //порядок отображения в списке иконок

        public Avatars(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var gv = new GetValues(null, data);
            gv.Get(out Id, "id");
            // Literal backslash-n pairs in the text are turned into real line breaks.
            Title = gv.GetString("title").Replace("\\n", "\n");
            Image = gv.GetString("image").Replace("\\n", "\n");
            // Each element of the "restrictions" list becomes a RestrictionType built with the
            // same storage.
            Restrictions = InitArrayRestrictions(storage, Assets.Scripts.Common.JsonUtils.GetList<object>(data, "restrictions"));
            gv.Get(out AvailOnStart, "availOnStart");
            gv.Get(out Order, "order");
        }

        public Sprite LoadSprite()
        {
            return Tools.AtlasManager.Load(Image);
        }


        public bool IsUnlocked(ServerSide.UserInfo userInfo)
        {
            // The avatar counts as unlocked if the user meets its restrictions or if an avatar
            // with the same Id is in the user's unlocked list.
            return userInfo.IsRestrictionSatisfied(Restrictions) || userInfo.UnlockedAvatars.Find(avatar=> avatar.Id == Id) != null;
        }        
        
        private List<RestrictionType> InitArrayRestrictions(Storage storage, List<object> data)
        {
            var result = new List<RestrictionType>();
            foreach (var item in data)
            {
                result.Add(new RestrictionType(storage, item as Dictionary<string, object>));
            }
            return result;
        }       
        
    }
}
