/*
 * Holds one named animator parameter; bools and triggers are stored as 0 or 1 in the same float
 * Value that integers use.
 */
using System;
using UnityEngine;

namespace Common.LegacyAnimator
{
  [Serializable]
  public class Parameter
  {
    public string Name;
    public AnimatorControllerParameterType Type;
    public float Value;

    public Parameter(string name, AnimatorControllerParameterType type, float defaultValue)
    {
      Name = name;
      Type = type;
      Value = defaultValue;
    }
  }
}
