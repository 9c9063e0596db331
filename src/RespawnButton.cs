/*
 * Tracks match state for a respawn button that starts hidden. It records the local player id on
 * content load and hides itself on game over or when that player respawns. It toggles the
 * Animator's isOvertime flag when the PvP timer enters or leaves additional time, warning or
 * overtime.
 */
using UnityEngine;
using UnityEngine.UI;

using Network;

using Yarx;

public class RespawnButton : MonoBehaviour
{
    public Text Label;

    private CompositeDisposable _subscriptions;
    private string _playerId;
    private bool _gameOver;
    private bool _isOvertime;
    private Animator _animator;

    void Start()
    {
        _subscriptions = new CompositeDisposable()
        {
            CommandsStreams.Main.Subscribe<TimerData>("Connector.pvpTimer", OnPvpTimer),
            CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
            CommandsStreams.Main.Subscribe<RespawnData>("Connector.respawn", OnRespawn),
            CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad),
        };
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        if (_subscriptions != null)
        {
            _subscriptions.Dispose();
            _subscriptions = null;
        }
    }

    private void OnContentLoad(AcceptData data)
    {
        _playerId = data.PlayerId;
    }

    private void OnPvpTimer(TimerData data)
    {
        bool isOvertime = data.AdditionalTime || data.Warning || data.Overtime;
        // The flag is written only when it changes, so the Animator is not touched on every timer
        // tick.
        if (_isOvertime != isOvertime)
        {
            _isOvertime = isOvertime;
            GetAnimator().SetBool("isOvertime", _isOvertime);
        }
    }

    private void OnGameOver(GameOverData data)
    {
        _gameOver = true;
        gameObject.SetActive(false);
    }

    private void OnRespawn(RespawnData data)
    {
        if (data.PlayerId.Equals(_playerId))
        {
            gameObject.SetActive(false);
        }
    }

    private Animator GetAnimator()
    {
        // Looks the Animator up on first use and caches it.
        return _animator ?? (_animator = GetComponent<Animator>());
    }
}
