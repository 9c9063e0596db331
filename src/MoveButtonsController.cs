/*
 * Drives the left and right move-button animators from map points and nearby danger. Map point
 * messages set isNoWay on a side with no move in that direction. Each frame, Update tests the
 * player against shown danger areas and live sniper units, sets isDanger on buttons that have a
 * way, and plays a danger sound once on entry. The camera amount cross-fades two edge gradients
 * through a curve. Update does nothing until Connector.startGame has cached the player unit.
 */
using Assets.Scripts.Common;
using BaseScene;
using Network;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarx;

public class MoveButtonsController : MonoBehaviour
{
    [SerializeField] private Animator _leftButton;
    [SerializeField] private Animator _rightButton;
    [SerializeField] private CanvasGroup _leftGradient;
    [SerializeField] private CanvasGroup _rightGradient;
    [SerializeField] private AnimationCurve _gradientCurve;
    private CompositeDisposable _subscriptions;
    private bool _hasLeftPoint;
    private bool _hasRightPoint;
    /// <summary>
    /// Filled by Area.show with each area's transform and radius, and emptied by transform match on
    /// Area.hide.
    /// </summary>
    private readonly List<DangerArea> _dangerAreas = new List<DangerArea>();
    /// <summary>
    /// List.Remove drops one occurrence, so a unit started twice needs two stop messages.
    /// </summary>
    private readonly List<Unit> _sniperUnits = new List<Unit>();
    private Unit _playerUnit;
    private bool _isInDangerArea;
    private MapPoint _currentPoint;
    private MapPoint _nextPoint;

    public void Awake()
    {
        _subscriptions = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<Transform, float>("Area.show", OnNewDangerArea),
            CommandsStreams.Main.Subscribe<Transform>("Area.hide", OnHideDangerArea),
            CommandsStreams.Main.Subscribe<PointsStateData>("Connector.MapPointsChanged", OnMapPointsChanged),
            CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
            CommandsStreams.Main.Subscribe<Unit>("sniperLaser.sniperDangerStart", OnSniperDangerStart),
            CommandsStreams.Main.Subscribe<Unit>("sniperLaser.sniperDangerStop", OnSniperDangerStop),
            CommandsStreams.Main.Subscribe<float>("TopDownCameraManager.UpdateAmount", OnUpdateAmount),
        };
    }

    private void OnUpdateAmount(float amount)
    {
        // Example: amount 0.25 sets the left gradient to curve(0.75) and the right to curve(0.25),
        // so the two sides mirror each other.
        _leftGradient.alpha = _gradientCurve.Evaluate(1 - amount);
        _rightGradient.alpha = _gradientCurve.Evaluate(amount);
    }

    public void OnDestroy()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void OnStartGame(StartGameData startGameData)
    {
        _playerUnit = Unit.GetPlayerUnit();
    }

    private void OnSniperDangerStart(Unit unit)
    {
        _sniperUnits.Add(unit);
    }

    private void OnSniperDangerStop(Unit unit)
    {
        _sniperUnits.Remove(unit);
    }

    private void OnMapPointsChanged(PointsStateData data)
    {
        _currentPoint = MapPoint.GetPoint(data.CurrentPointId);
        _nextPoint = MapPoint.GetPoint(data.NextPointId);
        // A pending next point enables both directions; otherwise each side depends on whether the
        // current point has a neighbour there.
        var hasLeft = _nextPoint != null || _currentPoint.GetLeftPoint() != null;
        var hasRight = _nextPoint != null || _currentPoint.GetRightPoint() != null;
        _hasLeftPoint = hasLeft;
        _hasRightPoint = hasRight;
        SetNoWayState(_leftButton, !_hasLeftPoint);
        SetNoWayState(_rightButton, !_hasRightPoint);
    }

    private void Update()
    {
        if (_playerUnit == null)
        {
            return;
        }
        var wasInDangerArea = _isInDangerArea;
        _isInDangerArea = false;
        foreach (var dangerArea in _dangerAreas)
        {
            var distance = Vector3.Distance(_playerUnit.transform.position, dangerArea.Transform.position);
            // An area counts only while the player is inside its radius and it is not yet visited;
            // the first match ends the loop.
            if (distance < dangerArea.Radius && !dangerArea.IsVisited)
            {
                _isInDangerArea = true;
                break;
            }
        }
        // Any sniper unit that is still alive also counts as danger, whatever its distance.
        _isInDangerArea |= _sniperUnits.Any(IsAliveUnit);
        UpdateButtonStates();

        // The sound plays only on the frame the player enters danger, not on every frame spent in
        // it.
        if (!wasInDangerArea && _isInDangerArea)
        {
            CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.DangerEvent);
        }

        // Outside all danger, every listed area is marked visited, so it stops counting even if
        // the player walks back into it; an area shown while the player stands outside it is
        // marked visited on the next frame.
        if (!_isInDangerArea)
        {
            foreach (var dangerArea in _dangerAreas)
            {
                dangerArea.IsVisited = true;
            }
        }
    }

    private bool IsAliveUnit(Unit unit)
    {
        return unit.IsAlive;
    }

    private void UpdateButtonStates()
    {
        SetDangerState(_leftButton, _isInDangerArea && _hasLeftPoint);
        SetDangerState(_rightButton, _isInDangerArea && _hasRightPoint);
    }

    private void SetDangerState(Animator animator, bool value)
    {
        // Inactive or disabled animators are skipped; isDanger catches up on a later frame, but
        // isNoWay is only written again on the next map point message.
        if (animator.isActiveAndEnabled)
        {
            animator.SetBool("isDanger", value);
        }
    }

    private void SetNoWayState(Animator animator, bool value)
    {
        if (animator.isActiveAndEnabled)
        {
            animator.SetBool("isNoWay", value);
        }
    }

    private void SetTriggerBlock(Animator animator)
    {
        if (animator.isActiveAndEnabled)
        {
            animator.SetTrigger("isBlocked");
        }
    }

    private void OnHideDangerArea(Transform transform)
    {
        for (var i = 0; i < _dangerAreas.Count; i++)
        {
            if (_dangerAreas[i].Transform == transform)
            {
                _dangerAreas.RemoveAt(i);
            }
        }
    }

    private void OnNewDangerArea(Transform transform, float radius)
    {
        // Areas are appended with no duplicate check.
        _dangerAreas.Add(new DangerArea(transform, radius));
    }
}
