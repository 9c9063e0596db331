/*
 * Extension used by the activity conditions to compare an Animator's integer parameter with an
 * expected value.
 */
using System.Linq;
using UnityEngine;

namespace UI.SceneActivityController
{
  public static class AnimatorUtils
  {
    /// <summary>
    /// -1 always passes. Otherwise the parameter must exist, or a warning is logged and false
    /// returned, and its integer value must match exactly.
    /// </summary>
    public static bool IsParameterEquals(this Animator animator, string parameterName, int value)
    {
      if (value != -1)
      {
        if (!animator.parameters.Any(parameter => parameter.name == parameterName))
        {
          Debug.LogWarningFormat("Cant find parametr '{0}' in animator. Cant check condition => return false", parameterName);
          return false;
        }

        int animatorValue = animator.GetInteger(parameterName);
        if (value != animatorValue)
        {
          return false;
        }
      }

      return true;
    }
  }
}
