/*
 * Counts a unit's timer down each frame on a UI label pinned over the unit's HP bar bone.
 * Initialize must run before the first Update; IsActive stays true while time remains.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;
using Yarx;

[
	RequireComponent(typeof(Animator))]
public class BotTimer : MonoBehaviour
{
	private const int WARNING_TIME = 10;
	private float _remainTime;
	private Animator _animator;
	private CompositeDisposable _subscriptions;
	private Camera _uiCamera;
	private Camera _mainCamera;
	private RectTransform _transform;

	[SerializeField]
	private Text _timerLabel;

	public Unit Unit { get; private set; }

	public bool IsActive
	{
		get { return _remainTime > 0; }
	}

	public void Initialize(Unit unit, float timer)
	{
		_remainTime = timer;
		_animator = GetComponent<Animator>();
		_transform = transform as RectTransform;
		Unit = unit;

		Canvas canvas = GetComponentInParent<Canvas>();
		if (canvas != null)
		{
			_uiCamera = canvas.worldCamera;
		}

		_mainCamera = Camera.main;
	}

	void Update()
	{
		_animator.SetBool("Less10Seconds", _remainTime < WARNING_TIME);

		Utils.BindToPoint(_transform, Unit.HpBarBone.position, _uiCamera, _mainCamera);

		// Binding happens before this check, so a frozen unit's timer keeps following it but stops
		// counting.
		if (Unit.State.Freezed.Value)
		{
			return;
		}

		_remainTime -= Time.deltaTime;

		// Rounds up, so 9.2 seconds left shows 10.
		_timerLabel.text = Mathf.CeilToInt(_remainTime).ToString();
	}
}
