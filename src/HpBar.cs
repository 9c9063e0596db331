/*
 * Draws a health bar over a unit. Init binds the unit, name and colors, and every handler filters
 * events by that unit's id, so Init must run before events arrive. Fg jumps to the new health
 * fraction, and FgPrev trails it along AnimationPrevToCurrentValue in Update. DelayedDamage shows
 * poison damage still to come, which Update drains into the health value over the DoT duration.
 * LateUpdate keeps the bar over non-player units and scales the chat sticker with camera distance.
 */
using System;
using Assets.Scripts.Common;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Network;
using GamePlay.BattleHUD;
using ServerData;

public class HpBar : MonoBehaviour, IMecanimEventReceiver
{
  public const string EVENT_SET_STATE = "HpBar.setState";

  [SerializeField]
  private ChatStickers _stickers;
  [SerializeField]
  private Image _sticker;


  public Image Bg;
  public Image Fg;
  public Image FgPrev;
  public Image RegenedHp;
  public Image DelayedDamage;

  public AnimationCurve AnimationPrevToCurrentValue;

  public Text NameLabel;

  public Unit Unit { get; private set; }

  [SerializeField]
  private float _nearPlane;
  [SerializeField]
  private float _farPlane = 100f;
  [SerializeField]
  private float _farScale = 10f;

  private Camera _uiCamera;
  private Animator _animator;
  private Camera _mainCamera;
  private CompositeDisposable _subscriptions;

  private float _fgMaxWidth;

  private float _prevHp;
  private float _currentHp;
  private float _timerAnimation;
  private float _interpolationSpeed = 0.2f;
  private float _regenedHp;
  private float _dotDamage;
  private float _dotDuration;
  private int _maxHealth;

  public void Init(Unit unit)
  {
    Unit = unit;
    _dotDamage = 0;
    _dotDuration = 0;
    NameLabel.text = GetUnitName();

    var color = unit.HpBarColor;
    // FgPrev gets the same color at half brightness with alpha kept, so red (1,0,0,1) becomes
    // (0.5,0,0,1).
    var halfColor = unit.HpBarColor * 0.5f;
    halfColor.a = color.a;
    Fg.color = color;
    FgPrev.color = halfColor;
    
  }

  private void Awake()
  {
    // All bar widths are fractions of this width. Without Bg it stays 0.
    if (Bg != null)
    {
      _fgMaxWidth = Bg.rectTransform.sizeDelta.x;
    }
  }

  private void Start()
  {
    var canvas = GetComponentInParent<Canvas>();
    if (canvas != null)
    {
      _uiCamera = canvas.worldCamera;
    }
  }

  private void OnEnable()
  {
    _subscriptions = new CompositeDisposable
    {
      CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged),
      CommandsStreams.Main.Subscribe<HealthData>("Connector.setHealth", OnSetHealth),
      CommandsStreams.Main.Subscribe("Connector.closeGame", OnCloseGame),
      CommandsStreams.Main.Subscribe<DeathData>("Connector.dead", OnDead),
      CommandsStreams.Main.Subscribe<DotDamageData>("Connector.gotDamage", OnDotDamage),
      CommandsStreams.Main.Subscribe<ChatStickerData>("Connector.chatSticker", OnChatSticker)
    };

    // Each enable starts from a full bar with no trail, no regen and no pending poison.
    Fg.rectTransform.sizeDelta = new Vector2(_fgMaxWidth, Fg.rectTransform.sizeDelta.y);
    FgPrev.rectTransform.sizeDelta = new Vector2(_fgMaxWidth, FgPrev.rectTransform.sizeDelta.y);
    RegenedHp.rectTransform.sizeDelta = new Vector2(0, RegenedHp.rectTransform.sizeDelta.y);
    _currentHp = 1f; // PVP. At first round HP = 1 but HP was not sent from server
    _prevHp = 1f;
    _regenedHp = 0f;
    _dotDamage = 0;
    _dotDuration = 0;
    GetAnimator().SetBool("isHealthy", true);
    // Rebind returns the animator to its default state with isHealthy set.
    GetAnimator().Rebind();
  }

  private void OnDisable()
  {
    Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
  }

  private void OnChatSticker(ChatStickerData data)
  {
    // Stickers for other players are ignored. The sprite is chosen by sticker type from the
    // ChatStickers list.
    if (data.PlayerId != Unit.Id)
    {
      return;
    }
    _sticker.sprite = _stickers.Icons.Find(item => item.Type == data.SticherType).Image;
    GetAnimator().SetBool("isActive", true);
    GetAnimator().SetTrigger("Emoji");
  }

  private string GetUnitName()
  {
    return string.IsNullOrEmpty(Unit.Name) ? "Player" : Unit.Name;
  }

  /// <summary>
  /// Called with the animator's event name, and the bar hides itself once the expiry animation
  /// reports HpBarExpired.
  /// </summary>
  public void EventHandler(string mecanimParameter)
  {
    if (mecanimParameter == "HpBarExpired")
    {
      gameObject.SetActive(false);
    }
  }

  private void OnDead(DeathData data)
  {
    if (IsMe(data.PlayerId) && GetAnimator().isInitialized)
    {
      GetAnimator().SetBool("isDead", true);
    }
  }

  /// <summary>
  /// The unit flagged IsPlayer never matches, so its bar ignores death events.
  /// </summary>
  private bool IsMe(string unitId)
  {
    return !Unit.IsPlayer && unitId == Unit.Id;
  }

  private void OnSetHealth(HealthData data)
  {
    if (Unit.Id == data.PlayerId)
    {
      UpdateHealth(data.Percent);
    }
  }

  private void UpdateHealth(float healthPercent)
  {
    // A current value of 1 means untouched, and the first change switches the animator from
    // healthy to active.
    var isFirstHit = Mathf.Approximately(_currentHp, 1);
    if (isFirstHit)
    {
      GetAnimator().SetBool("isHealthy", false);
      GetAnimator().SetBool("isActive", true);
    }

    // Dying from full health hides the bar at once instead of playing the death state.
    if (healthPercent <= 0 && isFirstHit)
    {
      gameObject.SetActive(false);
      return;
    }

    if (healthPercent <= 0)
    {
      GetAnimator().SetBool("isDead", true);
    }

    // The trailing timer restarts only after FgPrev has caught up. A hit during the trail
    // continues the running animation toward the new value.
    if (Mathf.Approximately(_prevHp, _currentHp))
    {
      _timerAnimation = 0f;
    }

    _currentHp = healthPercent;

    var sizeDelta = Fg.rectTransform.sizeDelta;
    // At 0.4 health with a bar 200 wide, Fg becomes 80 wide.
    sizeDelta.x = _currentHp * _fgMaxWidth;
    Fg.rectTransform.sizeDelta = sizeDelta;
  }

  private void OnDotDamage(DotDamageData data)
  {
    if (Unit.Id != data.TargetId)
    {
      return;
    }
    // Для отрисовки повреждений от яда
    UpdateHealth(_currentHp);
    
    // Damage is added as a share of full health, so 30 of 300 adds 0.1. Each new hit restarts the
    // duration for the whole pending amount.
    _dotDamage += (float)data.Damage / data.FullHealth;
    _dotDuration = Storage.GetStorage().WeaponSettings.DotsDuration;
    RedrawDataDamage();
  }

  private void RedrawDataDamage()
  {
    var sizeDelta = DelayedDamage.rectTransform.sizeDelta;
    // The pending poison segment is never wider than the current Fg width.
    var width = Mathf.Min(_dotDamage * _fgMaxWidth, Fg.rectTransform.sizeDelta.x);
    DelayedDamage.rectTransform.sizeDelta = new Vector2(width, sizeDelta.y);
  }

  private void OnHpChanged(HpData data)
  {
    if (Unit.Id == data.TargetId)
    {
      UpdateHealth(data.Health);
    }
  }

  private void OnCloseGame()
  {
    gameObject.SetActive(false);
  }

  private void Update()
  {
    // The trail advances with the game clock, while the poison drain below uses Unity's frame
    // time.
    _timerAnimation += ServerSide.Time.GameTime.DeltaTime;

    // The time of the curve's last key is the length of the trail, so the curve needs at least one
    // key.
    if (_timerAnimation >= AnimationPrevToCurrentValue.keys[AnimationPrevToCurrentValue.keys.Length - 1].time)
    {
      if (!Mathf.Approximately(_prevHp, _currentHp))
      {
        _prevHp = _currentHp;
        FgPrev.rectTransform.sizeDelta = Fg.rectTransform.sizeDelta;
      }
    }
    else
    {
      var tInterp = AnimationPrevToCurrentValue.Evaluate(_timerAnimation);
      var value = Mathf.Lerp(_prevHp, _currentHp, tInterp);

      var sizeDelta = FgPrev.rectTransform.sizeDelta;
      sizeDelta.x = value * _fgMaxWidth;
      FgPrev.rectTransform.sizeDelta = sizeDelta;
    }

    if (_dotDuration > 0 && _dotDamage > 0)
    {
      // Capping the step at the remaining duration keeps the drain from overshooting. With 0.1
      // pending over 2 seconds and a 0.5 frame, 0.025 is lost, 0.075 stays pending and 1.5 seconds
      // remain.
      var dotUpdateInterval = Mathf.Min(_dotDuration, Time.deltaTime);
      var hpPerUpdateInterval = _dotDamage * dotUpdateInterval / _dotDuration;
      _dotDuration -= dotUpdateInterval;
      var lostDmg = _dotDamage;
      _dotDamage = Mathf.Max(0, _dotDamage - hpPerUpdateInterval);
      // On the last step, whatever was pending is lost in full, so rounding cannot leave any of it
      // behind.
      if (_dotDuration <= 0)
      {
        _dotDamage = 0;
      }
      else
      {
        lostDmg -= _dotDamage;
      }
      
      UpdateHealth(_currentHp - lostDmg);
    }

    RedrawDataDamage();

    var size = RegenedHp.rectTransform.sizeDelta;
    // The regen segment width is its fraction of the full width.
    size.x = _fgMaxWidth * _regenedHp;
    RegenedHp.rectTransform.sizeDelta = size;
  }

  private void LateUpdate()
  {
    if (_uiCamera == null || Unit == null)
    {
      return;
    }

    if (!Unit.IsPlayer)
    {
      // Bars of non-player units follow HpBarBone when it is set, or else the unit's root, raised
      // by HpBarOffset.
      var tr = Unit.HpBarBone ? Unit.HpBarBone : Unit.transform;
      var pos = tr.transform.position + new Vector3(0, Unit.HpBarOffset);
      Assets.Scripts.Common.Utils.BindToPoint(transform as RectTransform, pos, _uiCamera, GetMainCamera());
    }

    var distanceBetweenPlanes = _farPlane - _nearPlane;
    float t;
    if (distanceBetweenPlanes < Mathf.Epsilon)
    {
      t = 1f;
    }
    else
    {
      var distanceBetweenCameras = (Unit.transform.position - GetMainCamera().transform.position).magnitude;
      t = (Mathf.Clamp(distanceBetweenCameras, _nearPlane, _farPlane) - _nearPlane) / (_farPlane - _nearPlane);
    }
    // With the defaults of near 0, far 100 and a far scale of 10, a unit 50 away gives t = 0.5 and
    // a sticker scale of 5.5. Stickers therefore grow with distance.
    var newScale = Mathf.Lerp(1f, _farScale, t);

    _sticker.transform.localScale = new Vector3(newScale, newScale, newScale);
  }

  private Animator GetAnimator()
  {
    // The animator and the main camera are fetched once and then cached.
    return _animator ? _animator : (_animator = GetComponent<Animator>());
  }

  private Camera GetMainCamera()
  {
    return _mainCamera ? _mainCamera : (_mainCamera = Camera.main);
  }
}
