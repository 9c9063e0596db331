/*
 * Answers requests on the EVENT_GET_TRANSFORM command stream by passing this object's transform to
 * the caller's callback. It also exposes the serialized camera and character roots as transforms.
 * The subscription exists only while the component is enabled.
 */
using UnityEngine;
using Yarx;
using Assets.Scripts.Common;

public class GameOverCameraManager : MonoBehaviour 
{
  public const string EVENT_GET_TRANSFORM = "GameOverCameraManager.eventGetTransform";

  [SerializeField]
  private GameObject _cameraRoot;
  [SerializeField]
  private GameObject _characterRoot;

  private CompositeDisposable _subscriptions;

  private void OnEnable()
  {
    _subscriptions = new CompositeDisposable {
      CommandsStreams.Main.Subscribe<System.Action<Transform>>(EVENT_GET_TRANSFORM, OnGetTransform)
    };
  }

  private void OnDisable()
  {
    Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
  }

  public Transform GetCameraRoot()
  {
    return _cameraRoot.transform;
  }

  public Transform GetCharacterRoot()
  {
    return _characterRoot.transform;
  }

  private void OnGetTransform(System.Action<Transform> action)
  {
    action.Invoke(transform);
  }
}
