/*
 * Shows its listed objects only for one base scene type. Each BottomConroller.LoadScene command
 * activates them when the loaded type matches Type and deactivates them otherwise. The
 * subscription is made in Awake and disposed in OnDestroy, so it keeps reacting while the
 * component is disabled.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI
{
  public class SceneEnabler : MonoBehaviour
  {
    [SerializeField]
    private BottomConroller.BaseSceneType Type;

    [SerializeField]
    private List<GameObject> _objects;
    private CompositeDisposable _subscriptions;
    
    private void Awake()
    {
      _subscriptions = new CompositeDisposable();
      _subscriptions.Add(CommandsStreams.Main.Subscribe<BottomConroller.BaseSceneType>("BottomConroller.LoadScene", OnLoadScene));
    }

    private void OnLoadScene(BottomConroller.BaseSceneType sceneType)
    {
      foreach (GameObject o in _objects)
      {
        o.SetActive(sceneType == Type);
      }
    }

    private void OnDestroy()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }
  }
}
