/*
 * Shows a floating damage or healing number pinned to a world position. Init sets the text, colour
 * and Animator parameters. The label hides itself when the event stream subscribed in OnEnable
 * reports DamageLabelExpired from its own object, and LateUpdate keeps it over the world point.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class DamageLabel : MonoBehaviour
{
    private Vector3 _position;

    public enum Type
    {
        Default,
        Healing,
        Critical
    }


    public Text Label;


    public Color DamageColor;
    public Color CriticalDamageColor;
    public Color HealingColor;

    Yarx.CompositeDisposable _subscriptions;

    public void Init(int value, Type type, Vector3 position, bool isZoomedIn, bool isCritical, Network.DamageTypeCode code)
    {
        _position = position;
        GetComponent<GamePlay.BattleHUD.FovScale>().Init(position, isZoomedIn);

        // Only the magnitude is shown, so -25 and 25 both read 25, and the type's colour tells
        // them apart.
        Label.text = Mathf.Abs(value).ToString();
        Label.color = NumbersColor(type);
                           
        var animator = GetComponent<Animator>();
        // Rebind resets the Animator so a reused label replays its animation from the start.
        animator.Rebind();

        
        
        if (value == 0)
        {
            animator.SetBool("isBlock", (value == 0));
        }
        else
        {
            animator.SetBool("isCritical", isCritical);
        }

        // RND!
        var spawnPosition = isCritical ? 0f : UnityEngine.Random.Range(0.15f, 1f);
        if (UnityEngine.Random.value > 0.5f)
        {
            spawnPosition *= -1;
        }
        animator.SetFloat("SpawnPosition", spawnPosition);

        animator.SetInteger("DamageType", (int)code);

    }

    void OnEnable()
    {
        _subscriptions = new Yarx.CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent)
        };
    }

    void OnDisable()
    {
        _subscriptions.Dispose();
    }

    public static Type GetType(Network.HpData data)
    {
        // Healing is checked first, so negative damage counts as healing even when flagged
        // critical, and damage over time never counts as critical.
        if (data.Damage < 0)
            return Type.Healing;

        if ((data.HeadShot || data.IsCritical) && !data.IsDot)
            return Type.Critical;

        return Type.Default;
    }

    void OnMecanimEvent(string mecanimEvent, GameObject source)
    {
        if (gameObject != source)
            return;

        if (mecanimEvent.Equals("DamageLabelExpired")) 
            gameObject.SetActive(false);
    }

    private Color NumbersColor(Type type)
    {
        if (type == Type.Healing)
            return HealingColor;

        return (type == Type.Critical)
            ? CriticalDamageColor
            : DamageColor;
    }

    void LateUpdate()
    {
        var cam = GetComponentInParent<Canvas>().worldCamera;
        if (cam != null)
        {
            // The world point goes to screen space through the main camera, then into the parent
            // rect's local space through the canvas camera.
            var screen = UnityEngine.Camera.main.WorldToScreenPoint(_position);
            var p = transform as RectTransform;
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(p.parent as RectTransform, screen, cam, out local);

            p.localPosition = local;
        }
    }
}
