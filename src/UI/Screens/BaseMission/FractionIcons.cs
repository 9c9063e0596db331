/*
 * Inspector table that maps a fraction id, picked from the fractions storage list, to its icon
 * sprite.
 */
using System;
using System.Collections.Generic;
using Tools;
using UnityEngine;

namespace UI.Screens.BaseMission
{
[CreateAssetMenu]
public class FractionIcons: ScriptableObject
{
    public List<FractionIcon> Icons;
    
    [Serializable]
    public class FractionIcon
    {
        [ShowStorageSelect(ShowStorageSelect.CollectionE.Fractions)]
        public int FractionId;
        public Sprite Sprite;
    }
}
}
