/*
 * Pairs one damage type with the effect prefabs to spawn for it. Before each serialization it
 * refreshes a hidden serialized string with the damage type's name.
 */
using System;
using JetBrains.Annotations;
using Network;
using UnityEngine;

namespace GamePlay
{
    [Serializable]
    public class DamageTypeDeathEffects : ISerializationCallbackReceiver
    {
        [SerializeField, HideInInspector, UsedImplicitly(ImplicitUseKindFlags.Access)] private string _name;
        public DamageTypeCode DamageType;
        /// <summary>
        /// Starts as an empty array, not null, so an instance created in code can be looped over at
        /// once.
        /// </summary>
        public GameObject[] Effects = new GameObject[0];

        public void OnBeforeSerialize()
        {
            _name = DamageType.ToString();
        }

        public void OnAfterDeserialize()
        {
        }
    }
}
