/*
 * Asset holding the default death effect prefabs and the prefabs for each damage type; it can be
 * created from the editor's asset menu.
 */
using Network;
using UnityEngine;

namespace GamePlay
{
    [CreateAssetMenu(fileName = "DeathEffectsSettings", menuName = "ScriptableObject/DeathEffectsSettings", order = 2)]
    public class DeathEffectsSettings : ScriptableObject
    {
        public GameObject[] DefaultEffects = new GameObject[0];
        public DamageTypeDeathEffects[] DamageTypeEffects = new DamageTypeDeathEffects[0];
    }
}
