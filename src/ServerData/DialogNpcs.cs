/*
 * Describes a dialog character from one parsed JSON dictionary: a name, a picture string, its top
 * and bottom values, and a color string parsed into ColorE.
 */
using System;
using ServerData;

namespace ServerData
{
    public class DialogNpcs : ContentEntity
    {
        public enum ColorE
        {
            blue = 0,
            red,

            /// <summary>
            /// None is set to Int32.MaxValue so that it stays clear of the real colors, which count
            /// up from 0.
            /// </summary>
            None = 2147483647
        }

        public Storage Storage;

        public readonly Int32 Id;
        public readonly String Name;
        public readonly String Picture;
        public readonly Single PictureTop;
        public readonly Single PictureBottom;
        public readonly ColorE Color;

        public DialogNpcs(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            Name = getValue.GetString("name").Replace("\\n", "\n");
            Picture = getValue.GetString("picture").Replace("\\n", "\n");
            getValue.Get(out PictureTop, "pictureTop");
            getValue.Get(out PictureBottom, "pictureBottom");
            // ColorE.None is passed to ParseEnum as the default value for the color key.
            Color = Assets.Scripts.Common.JsonUtils.ParseEnum(data, "color", ColorE.None);
        }

        

    }
}
