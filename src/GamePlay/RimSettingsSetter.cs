/*
 * Declares a component with no members or behaviour.
 */
using UnityEngine;

namespace GamePlay
{
    public class RimSettingsSetter : MonoBehaviour
    {
    }
}
