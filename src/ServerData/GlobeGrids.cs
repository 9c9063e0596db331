/*
 * Holds a globe grid entry's names, its picture and a Coords string that itself contains JSON.
 * GetRotation parses that string on its first call and builds a Vector3 from the integer values
 * rotationX, rotationY and rotationZ, with 0 given as each default. It caches the result in
 * _rotation for later calls. Example: Coords {"rotationX":10,"rotationY":-45,"rotationZ":0} yields
 * (10, -45, 0).
 */
using System;
using System.Collections.Generic;
using UnityEngine;


// ReSharper disable once CheckNamespace
namespace ServerData
{
    public partial class GlobeGrids: ContentEntity
    {
        public Storage Storage; public readonly int Id; public readonly string Name; public readonly string Title; public readonly string Coords; public readonly string Picture;
        /// <summary>
        /// Null until GetRotation first runs; Coords is readonly, so the cached value never goes
        /// stale.
        /// </summary>
        private Vector3? _rotation;
        public GlobeGrids(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
            getValues.Get(out Id, "id", 0);
            Name = getValues.GetString("name", String.Empty).Replace("\\n", "\n");
            Title = getValues.GetString("title", String.Empty).Replace("\\n", "\n");
            Coords = getValues.GetString("coords", String.Empty).Replace("\\n", "\n");
            Picture = getValues.GetString("picture", String.Empty).Replace("\\n", "\n");
        }
    
        public Vector3 GetRotation()
        {
            if (this._rotation != null) return _rotation.Value;
            var value = MiniJSON.Json.Deserialize(Coords) as Dictionary<string, object>;
            var rotationX = Assets.Scripts.Common.JsonUtils.JsonGetInt("rotationX", value, 0);
            var rotationY = Assets.Scripts.Common.JsonUtils.JsonGetInt("rotationY", value, 0);
            var rotationZ = Assets.Scripts.Common.JsonUtils.JsonGetInt("rotationZ", value, 0);
            this._rotation = new Vector3(rotationX, rotationY, rotationZ);
            return _rotation.Value;
        }
    }
}
