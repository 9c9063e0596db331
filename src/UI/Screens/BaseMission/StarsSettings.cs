/*
 * Asset that maps star counts to sprites. GetSprite returns the sprite of the first entry whose
 * count matches, or null when no entry matches.
 */
using System;
using System.Linq;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    [CreateAssetMenu]
    public class StarsSettings : ScriptableObject
    {
        [Serializable]
        public class StarCount
        {
            public int Count;
            public Sprite Sprite;
        }
        [SerializeField] private StarCount[] _starsSetting;

        public Sprite GetSprite(int count)
        {
            StarCount result = _starsSetting.FirstOrDefault(item => item.Count == count);
            return result != null ? result.Sprite : null;
        }
    }
}
