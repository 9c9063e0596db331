/*
 * One combat-log entry: Init sets its labels and owner. When a MecanimEvent broadcast named
 * CombatLogItemExpired comes from this entry's own GameObject, it removes itself from the log and
 * destroys itself. Init must run before that event, since _log is used.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatLogItem : MonoBehaviour
{
    public Text TitleLabel;
    public Text NumberLabel;

    private Yarx.CompositeDisposable _subscriptions;
    private CombatLog _log;
    
    public void Init(CombatLog log, string title, string number)
    {
        _log = log;
        TitleLabel.text = title;
        NumberLabel.text = number;
    }

    void OnEnable()
    {
        _subscriptions = new Yarx.CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent));
    }

    void OnDisable()
    {
        _subscriptions.Dispose();
    }

    void OnMecanimEvent(string mecanimEvent, GameObject source)
    {
        // The broadcast is shared by all objects, so events raised by other objects are ignored.
        if (gameObject != source)
            return;
        if (mecanimEvent.Equals("CombatLogItemExpired"))
        {
            _log.Remove(this);
            Destroy(gameObject);
        }
    }
}
