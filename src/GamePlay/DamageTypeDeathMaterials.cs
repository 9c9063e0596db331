/*
 * Pairs one damage type with the death material settings for its targets. Before each
 * serialization it copies the damage type's name into a hidden serialized string.
 */
using System;
using JetBrains.Annotations;
using Network;
using UnityEngine;

namespace GamePlay
{
    [Serializable]
    public class DamageTypeDeathMaterials : ISerializationCallbackReceiver
    {
        [SerializeField, HideInInspector, UsedImplicitly(ImplicitUseKindFlags.Access)] private string _name;
        public DamageTypeCode DamageType;
        /// <summary>
        /// Starts as an empty array, not null, so the duration calculator and the loops over it see
        /// no entries.
        /// </summary>
        public TargetMaterialsSettings[] TargetMaterials = new TargetMaterialsSettings[0];
        
        public void OnBeforeSerialize()
        {
            _name = DamageType.ToString();
        }

        public void OnAfterDeserialize()
        {
        }
    }
}
