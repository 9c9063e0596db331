/*
 * Shows a health-loss segment whose middle width is set by SetWidth. It hides itself when its own
 * animator reports HealthPortionLostStop.
 */
using UnityEngine;
using Yarx;

public class HealthPortionLost : MonoBehaviour
{
  public RectTransform Middle;

  private CompositeDisposable _subscriptions;

  private void OnEnable()
  {
    _subscriptions = new CompositeDisposable
    {
      CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent)
    };
  }

  private void OnDisable()
  {
    Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
  }

  public void SetWidth(float width)
  {
    var size = Middle.sizeDelta;
    size.x = width;
    Middle.sizeDelta = size;
  }

  private void OnMecanimEvent(string mecanimEvent, GameObject source)
  {
    var r = source.GetComponentInParent<HealthPortionLost>();
    // Mecanim events from every source arrive here, so only those raised under this object are
    // acted on.
    if (r != this)
    {
      return;
    }

    if (mecanimEvent.Equals("HealthPortionLostStop"))
    {
      gameObject.SetActive(false);
    }
  }
}
