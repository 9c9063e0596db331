/*
 * Drives a full-screen damage vignette made of two parts: a mesh kept just past the camera's near
 * plane and scaled to fill the view, and a UI image overlay that flashes on hits. Hit, health,
 * content-load, game-over and hide events from the main command stream set a target health
 * fraction and a start/end opacity range for each part. LateUpdate then either plays the rise
 * animation across those ranges or fades both parts, keeping the mesh at or above a floor set by
 * current health. The cached opacity fields always mirror what was last written to the material
 * and the image, and the range vectors read from them.
 */
using UnityEngine;
using UnityEngine.UI;

using ServerSide.Time;
using ServerData;
using Network;

using Yarx.Subjects;
using Assets.Scripts.Common;
using UI;
using Yarx;

[RequireComponent(typeof(Camera))]
public partial class DamageEffect : MonoBehaviour
{
    /// <summary>
    /// Size of the spawned mesh's bounds, measured once in Start and used as the divisor when
    /// scaling the mesh to the frustum.
    /// </summary>
    private Vector3 _meshSize;

    /// <summary>
    /// Publishing this event on the main stream hides both parts at once through Hide.
    /// </summary>
    public const string EVENT_HIDE = "DamageEffect.eventHide";

    /// <summary>
    /// Opacity lost per second while no rise animation plays; at 1, a fully opaque overlay fades
    /// out in one second.
    /// </summary>
    [SerializeField]
    [Range(0.0001f, 10f)]
    float _opacityDecrementPerSec = 1f;

    [SerializeField]
    MeshRenderer _effectMeshPrefab;

    /// <summary>
    /// Seconds after an overlay flash during which small hits do not flash the overlay again.
    /// </summary>
    [SerializeField]
    [Range(0.0001f, 10f)]
    float _overlayCooldown = 0.1f;

    /// <summary>
    /// Lost-health fraction above which a hit flashes the overlay even during the cooldown.
    /// </summary>
    [SerializeField]
    [Range(0f, 1f)]
    float _cooldownBreakDamage = 0.1f;

    [SerializeField]
    Image _instantDamageOverlay;

    [SerializeField]
    AnimationCurve _opacityIncrementForHpLost;

    [SerializeField]
    AnimationCurve _increaseAnimation;

    /// <summary>
    /// Maps the current health fraction to the lowest opacity the mesh fades to, so the vignette
    /// can stay visible while health is low.
    /// </summary>
    [SerializeField]
    AnimationCurve _minimumOpacityForHpPercent;

    /// <summary>
    /// Set on sharedMaterial, so every renderer that uses that material shares this value.
    /// </summary>
    private const string MATERIAL_OPACITY_KEY = "_Opacity";

    Camera _camera;
    MeshRenderer _effectMesh;

    CompositeDisposable _subscriptions;

    /// <summary>
    /// Starts at 0, so the first health report, for example 1 on content load, counts as a gain and
    /// not as damage.
    /// </summary>
    float _currentHpPercent;
    /// <summary>
    /// Elapsed time in the rise animation; the animation plays while this is below the curve's
    /// duration.
    /// </summary>
    float _animationTimeline;

    float _meshOpacity;
    float _overlayOpacity;

    float _fov;
    float _overlayCooldownTimer;
    /// <summary>
    /// x holds the start opacity and y the end opacity of the current rise; for the mesh, y is also
    /// the fade floor.
    /// </summary>
    Vector2 _meshOpacityRange = new Vector2();
    Vector2 _overlayOpacityRange = new Vector2();

    void OnEnable()
    {
        // Subscriptions are rebuilt on each enable and disposed in OnDisable, so no events are
        // handled while disabled.
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<HpData>(Connector.EVENT_HIT, OnHpChanged));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<HealthData>(Connector.EVENT_SET_HEALTH, OnSetHealth));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<AcceptData>(Connector.EVENT_CONTENT_LOAD, OnContentLoad));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<GameOverData>(Connector.EVENT_GAME_OVER, OnGameOver));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe(EVENT_HIDE, Hide));
        // The overlay image is used only when the image-effect quality setting is off.
        _instantDamageOverlay.gameObject.SetActive(!QualitySettingsController.IsImageEffectActive());
    }

    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    void Start()
    {
        _camera = GetComponent<Camera>();
        _effectMesh = Instantiate(_effectMeshPrefab, transform, false);
        _meshSize = _effectMesh.bounds.size;
        _meshOpacity = _effectMesh.sharedMaterial.GetFloat(MATERIAL_OPACITY_KEY);
        _overlayOpacity = _instantDamageOverlay.color.a;
        // Setting the timeline to the full duration makes IsAnimating false until the first
        // damage.
        _animationTimeline = _increaseAnimation.GetDuration();
        // The cooldown timer starts expired, so the first hit always flashes the overlay.
        _overlayCooldownTimer = _overlayCooldown;

        SetupMesh();

        SetMeshOpacity(0f);
        SetOverlayOpacity(0f);
    }

    void LateUpdate()
    {
        // The mesh is refit whenever the field of view changes, for example during zoom.
        if (!Mathf.Approximately(_fov, _camera.fieldOfView))
        {
            SetupMesh();
        }

        if (IsAnimating())
        {
            SetMeshOpacity(GetAnimatedOpacity(_meshOpacityRange));
            SetOverlayOpacity(GetAnimatedOpacity(_overlayOpacityRange));
            // Time advances after the frame's value is evaluated, so the first animated frame uses
            // the curve at time 0.
            _animationTimeline += GameTime.DeltaTime;
        }
        else
        {
            // The mesh fades but never drops below the health floor in y; the overlay fades toward
            // 0, where SetOverlayOpacity clamps it.
            SetMeshOpacity(Mathf.Max(DecreaseOpacity(_meshOpacity), _meshOpacityRange[1]));
            SetOverlayOpacity(DecreaseOpacity(_overlayOpacity));
        }

        if (IsOverlayCooldown())
        {
            _overlayCooldownTimer += GameTime.DeltaTime;
        }
    }

    float GetAnimatedOpacity(Vector2 opacityRange)
    {
        // Interpolates from x to y by the curve value; with range (0.2, 0.8) and a curve value of
        // 0.5 the result is 0.5.
        return opacityRange[0] + (opacityRange[1] - opacityRange[0]) * _increaseAnimation.Evaluate(_animationTimeline);
    }

    float DecreaseOpacity(float opacity)
    {
        return opacity - _opacityDecrementPerSec * GameTime.DeltaTime;
    }

    void SetupMesh()
    {
        // A small offset past the near plane keeps the mesh from being clipped.
        var distance = _camera.nearClipPlane + 0.0001f;
        _effectMesh.transform.localPosition = new Vector3(0f, 0f, distance);

        _fov = _camera.fieldOfView;

        // Height of the frustum at that distance is 2·d·tan(fov/2); with fov 60 and d ≈ 0.3 this
        // gives about 0.35, and the width is height times aspect.
        var height = 2f * distance * Mathf.Tan(_fov * 0.5f * Mathf.Deg2Rad);
        var width = height * _camera.aspect;

        // Dividing by the mesh's native size makes it cover the view exactly; depth scale stays 1.
        _effectMesh.transform.localScale = new Vector3(width / _meshSize.x, height / _meshSize.y, 1f);
    }

    void OnSetHealth(HealthData data)
    {
        var player = Unit.GetPlayerUnit();
        // Only health changes of the local player's unit affect the effect.
        if (player == null || player.Id != data.PlayerId)
        {
            return;
        }

        SetHealthPercent(data.Percent);
    }

    void OnHpChanged(HpData data)
    {
        var player = Unit.GetPlayerUnit();
        if (player == null || player.Id != data.TargetId)
        {
            return;
        }

        SetHealthPercent(data.Health);
    }

    void OnContentLoad(AcceptData data)
    {
        // Content load resets to full health; coming from a lower fraction this counts as healing
        // and snaps the mesh to its full-health floor.
        SetHealthPercent(1f);
    }

    void OnGameOver(GameOverData data)
    {
        // Lowers the mesh floor to 0 so the fade in LateUpdate carries the mesh fully out.
        _meshOpacityRange.Set(_meshOpacity, 0f);
    }

    void Hide()
    {
        // Lowering the floor as well keeps LateUpdate's Max from raising the mesh back to its
        // health floor.
        _meshOpacityRange.Set(_meshOpacity, 0f);
        SetMeshOpacity(0f);
        SetOverlayOpacity(0f);
    }

    void SetHealthPercent(float percent)
    {
        // Holds the previous fraction, despite its name; going from 0.8 to 0.5 calls OnDamage with
        // 0.3.
        var lostHpPercent = _currentHpPercent;
        _currentHpPercent = percent;
        _meshOpacityRange.Set(_meshOpacity, _minimumOpacityForHpPercent.Evaluate(_currentHpPercent));

        if (lostHpPercent > _currentHpPercent)
        {
            OnDamage(lostHpPercent - _currentHpPercent);
        }
        else if (!IsAnimating())
        {
            SetMeshOpacity(_meshOpacityRange[1]);
            SetOverlayOpacity(0f);
        }
    }

    void OnDamage(float lostHpPercent)
    {
        // With cooldown 0.1 and break 0.1, a hit of 0.05 arriving 0.04 s after the last flash
        // keeps the overlay where it is, while a hit of 0.2 flashes it again and restarts the
        // cooldown.
        if (!IsOverlayCooldown() || lostHpPercent > _cooldownBreakDamage)
        {
            // Max keeps a new flash from ever lowering an overlay that is already brighter.
            _overlayOpacityRange.Set(_overlayOpacity, Mathf.Max(_overlayOpacity, _opacityIncrementForHpLost.Evaluate(lostHpPercent)));
            _overlayCooldownTimer = 0f;
        }
        else
        {
            // A start equal to the end holds the overlay steady while the mesh still replays its
            // rise.
            _overlayOpacityRange.Set(_overlayOpacity, _overlayOpacity);
        }

        // Restarting the timeline starts the rise for both parts from their current opacities.
        _animationTimeline = 0f;
    }

    void SetMeshOpacity(float opacity)
    {
        opacity = Mathf.Clamp(opacity, 0f, 1f);
        // Clamping first, then skipping near-equal values, avoids writing to the material every
        // frame.
        if (!Mathf.Approximately(_meshOpacity, opacity))
        {
            _meshOpacity = opacity;
            _effectMesh.sharedMaterial.SetFloat(MATERIAL_OPACITY_KEY, _meshOpacity);
        }
    }

    void SetOverlayOpacity(float opacity)
    {
        opacity = Mathf.Clamp(opacity, 0f, 1f);
        if (!Mathf.Approximately(_overlayOpacity, opacity))
        {
            _overlayOpacity = opacity;
            var color = _instantDamageOverlay.color;
            color.a = _overlayOpacity;
            _instantDamageOverlay.color = color;
        }
    }

    bool IsAnimating()
    {
        return _animationTimeline < _increaseAnimation.GetDuration();
    }

    bool IsOverlayCooldown()
    {
        return _overlayCooldownTimer < _overlayCooldown;
    }
}
