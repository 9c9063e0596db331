/*
 * Reads developer settings from one parsed JSON dictionary: an id plus a screenshot width and
 * height as integers. The numbers are copied as read, with no range or sign checks.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class DevSettings : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        public readonly Int32 ScreenshotWidth;
        public readonly Int32 ScreenshotHeight;

        public DevSettings(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            getValue.Get(out ScreenshotWidth, "screenshotWidth");
            getValue.Get(out ScreenshotHeight, "screenshotHeight");
        }

        

    }
}
