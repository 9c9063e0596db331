/*
 * Maps a surface type to one of three configured effect paths and converts it with
 * Utils.GetResourcesPath.
 */
using ServerData;
using UnityEngine;

namespace GamePlay
{
    [CreateAssetMenu]
    public class ShotEffectData : ScriptableObject
    {
        public string NormalFxPath;
        public string ArmorFxPath;
        public string CritFxPath;

        public string GetPath(FxSettings.Entry.SurfaceTypesE surfaceType)
        {
            string path = string.Empty;
            if(surfaceType == FxSettings.Entry.SurfaceTypesE.armor)
            {
                path = ArmorFxPath;
            }
            else if(surfaceType == FxSettings.Entry.SurfaceTypesE.common)
            {
                path = NormalFxPath;
            }
            else if(surfaceType == FxSettings.Entry.SurfaceTypesE.crit)
            {
                path = CritFxPath;
            }

            // A null path is returned as null without conversion; surface types other than armor,
            // common and crit go through with an empty string.
            return path != null ? Assets.Scripts.Common.Utils.GetResourcesPath(path) : path;
        }
    }
}
