using System;
using Assets.Scripts.Common;
using GamePlay;
using UnityEngine;
using Yarx;

/// <summary>
/// Hands itself to whoever asks through "exploder.GetExploders" while enabled; the asker fires the
/// exploders whose event name matches. Exploding detaches the body part on the same object.
/// </summary>
public class Exploder : MonoBehaviour
{
    public const string EVENT_GET_EXPLODERS = "exploder.GetExploders";

    [SerializeField]
    private string _eventName;

    private CompositeDisposable _subscriptions;

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<Action<Exploder>>(EVENT_GET_EXPLODERS, OnGetExploders)
        };
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void OnGetExploders(Action<Exploder> callback)
    {
        callback(this);
    }

    /// <summary>
    /// Only the event name decides; the position lets the asker pick the nearest exploder itself.
    /// </summary>
    public bool Check(string eventName, Vector3 position = default(Vector3))
    {
        return _eventName == eventName;
    }

    public void Explode()
    {
        var detacher = GetComponent<BodyPartDetacher>();
        if (detacher != null)
        {
            detacher.Detach();
        }
    }
}
