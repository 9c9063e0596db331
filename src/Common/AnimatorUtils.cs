/*
 * Extension that sets an integer animator parameter from any enum by converting its value to int.
 */
using UnityEngine;

using System;

namespace Common
{
    public static class AnimatorUtils
    {
        public static void SetEnum(this Animator animator, string name, Enum value)
        {
            animator.SetInteger(name, Convert.ToInt32(value));
        }
    }
}
