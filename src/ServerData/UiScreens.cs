/*
 * Reads a UI screen record: its id, a screen name and a numeric screen type.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;

namespace ServerData
{
    public class UiScreens : ContentEntity
    {
        public Storage Storage;
        public readonly int Id;
        public readonly string ScreenName;
        public readonly int ScreenType;

        public UiScreens(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var values = new GetValues(null, data);



            values.Get(out Id, "id");

            // A missing name becomes an empty string. Literal backslash-n sequences in the data
            // are turned into real line breaks.
            ScreenName = values.GetString("screenName", string.Empty).Replace("\\n", "\n");

            values.Get(out ScreenType, "screenType");

        }

    }

}
