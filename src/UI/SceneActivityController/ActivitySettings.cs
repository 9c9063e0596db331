/*
 * Inspector entry that pairs an ActivityController with the weight and cooldown
 * SceneActivityController hands to it. Before serialization it rebuilds a hidden label from the
 * controller's object name, or a missing-controller note, plus weight and cooldown.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.SceneActivityController
{
  [Serializable]
  public class ActivitySettings : ISerializationCallbackReceiver
  {
    [SerializeField]
    [HideInInspector]
    private string _displayName;

    public ActivityController Controller;

    public float Weight;
    public float Cooldown;

    public void OnBeforeSerialize()
    {
      _displayName = Utils.F("{0} (W:{1},C:{2})", Controller != null ? Controller.gameObject.name : "Missed Controller!", Weight, Cooldown);
    }

    public void OnAfterDeserialize() {}
  }
}
