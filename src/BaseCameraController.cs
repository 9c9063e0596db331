/*
 * Moves the main camera along a Bezier spline in response to horizontal drags, with inertia after
 * release and an elastic zone near each end of the spline parameter. LateUpdate reads touches or
 * the mouse and ignores input that falls inside screen rects received through a command-stream
 * callback. It turns the horizontal drag into a change of _position within 0 to 1, then places and
 * rotates the camera at that point. Commands on the shared stream can block input or jump to the
 * spline point nearest a world position.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay.Bezier;
using ServerSide.Time;
using UnityEngine;
using Yarx;
using Yarx.Subjects;


internal partial class BaseCameraController : MonoBehaviour
{
    /// <summary>
    /// Precomputed spline samples that OnSetFocus searches for the parameter nearest a world point.
    /// </summary>
    private SplineSample[] _samples;

    public const string EVENT_SET_BASE_TOUCH = "BaseCameraController.setBaseTouch";
    public const string EVENT_SET_FOCUS = "BaseCameraController.eventFocus";
    
    public BezierSpline Spline;

    public float Angle;

    [Range(0.15f, 0.85f)]
    public float StartPoint = 0.5f;

    /// <summary>
    /// Width of the elastic zone at each end of the parameter range. Inside it, outward drags are
    /// damped, and on release the position springs back to the zone edge.
    /// </summary>
    [Range(0f, 0.5f)]
    public float ElasticLimit = 0f;

    public float SmoothTime = 0.5f;

    public float Sensitivity = 1f;

    private Vector2 _fakeTouchPosition;

    private bool Disable { get; set; }

    float _velocity;

    /// <summary>
    /// Current spline parameter, clamped to 0 to 1 after every move.
    /// </summary>
    float _position;
    
    [SerializeField]
    float _decelerationRate = 0.135f;
	private IDisposable _setTouchSubscription;
	private IDisposable _setFocusSubscription;
	private Camera _camera;
	private List<Rect> _untouchableScreenRects;

	public void Awake()
	{
        _samples = new SplineSample[30];
		_setTouchSubscription = CommandsStreams.Main.Subscribe<bool>(EVENT_SET_BASE_TOUCH, OnSetBaseTouch);
        Spline.GetMath().FillSamples(_samples);
	}

	public void OnDestroy()
	{
		Utils.DisposeAndSetNull(ref _setTouchSubscription);
	}

	private void OnEnable()
	{
		_setFocusSubscription = CommandsStreams.Main.Subscribe<Vector3>(EVENT_SET_FOCUS, OnSetFocus);
		// Requests the screen rects to ignore by sending a callback; the answer arrives in
		// OnGetUntouchableScreenRects.
		CommandsStreams.Main.OnNext("TouchBounds.EventGetUntouchableScreenRects", (Action<List<Rect>>)OnGetUntouchableScreenRects);
	}

	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _setFocusSubscription);
	}

	private Camera GetCamera()
	{
		if (_camera == null)
			_camera = Camera.main;
		return _camera;
	}

    /// <summary>
    /// A false value stops all camera movement in LateUpdate, including repositioning, until true
    /// is sent again.
    /// </summary>
    private void OnSetBaseTouch(bool value)
    {
        Disable = !value;
    }

    private void OnSetFocus(Vector3 focusPosition)
    {
        float focusingPosition = BezierSpline.GetTimeForNearPoint(focusPosition, _samples);

        // Keeps the focus outside the elastic zones so the camera rests without springing back,
        // and zeroes velocity to end any coasting.
        _position = Mathf.Clamp(focusingPosition, ElasticLimit, 1 - ElasticLimit);
		_velocity = 0;
	}

    private void Start()
    {   
        Disable = false;
        // Places the camera at StartPoint without setting its rotation; LateUpdate sets the
        // rotation.
        _position = StartPoint;
        var cam = GetCamera();

        if (cam != null)
        {
            var point = Spline.GetPoint(_position);
            cam.transform.position = point;
        }
    }
	
	private void LateUpdate ()
	{

	    if (Disable)
	    {
            return;
	    }

        Touch[] touches = Input.touches;
        bool hasTouches = touches.Length > 0 || Input.GetMouseButton(0);

	    if (hasTouches == true)
	    {
            Vector2 touchPosition = Vector2.zero;
            // The first touch decides whether input is ignored; the mouse position is used only
            // when there are no touches.
            touchPosition = touches.Length > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;

            if (CheckTouchBounds(touchPosition) == false)
            {
                return;
            }

	        Vector2 totalDelta = Vector2.zero;

	        foreach (Touch touch in touches)
	        {
	            totalDelta += touch.deltaPosition;
	        }

            var signedElasticPart = 1f;
            // Inside an end zone, a drag pushing further out is scaled by the squared depth
            // factor. With ElasticLimit 0.2 and _position 0.1 the factor is 0.5 squared, so 0.25.
            // Drags back toward the middle keep factor 1.
            if(_position < ElasticLimit && totalDelta.x >= 0)
            {
                signedElasticPart = _position/ElasticLimit;
            }
            else if (_position > 1 - ElasticLimit && totalDelta.x <= 0)
            {
                signedElasticPart = 1 - (_position - (1 - ElasticLimit)) / ElasticLimit;
            }
            signedElasticPart *= signedElasticPart;

            // Normalized by screen width, so at Sensitivity 1 a drag across the full screen moves
            // the parameter by 1; dragging right lowers the parameter.
            var delta = (totalDelta.x * signedElasticPart/ Screen.width) * Sensitivity;
            
	        _position -= delta;
            _position = Math.Min(1, Math.Max(0, _position));

            // Velocity takes the sign of the parameter change and is eased toward each frame's
            // drag rate rather than replaced.
            var velocity = -delta / GameTime.DeltaTime;

			_velocity = Mathf.Lerp(_velocity, velocity, GameTime.DeltaTime * 10);

        }
	    else
	    {
            // After release, a position inside an end zone is eased back to the zone edge with
            // SmoothDamp, and any velocity still heading outward is first cut to a tenth.
            if (_position < ElasticLimit || _position > 1 - ElasticLimit)
            {
                if ((_position < ElasticLimit && _velocity < 0) || (_position > 1 - ElasticLimit && _velocity > 0))
                {
                    _velocity *= 0.1f;
                }
            
                var destinationPosition = _position < ElasticLimit ? ElasticLimit : _position > 1 - ElasticLimit ? 1 - ElasticLimit : _position;
                _position = Mathf.SmoothDamp(_position, destinationPosition, ref _velocity, SmoothTime);
            }
            else if(Mathf.Abs(_velocity) > 0.01f)
            {
                var currentVelocity = _velocity;

                currentVelocity *= Mathf.Pow(_decelerationRate, GameTime.DeltaTime);

                _position += currentVelocity * GameTime.DeltaTime;
                _position = Math.Min(1, Math.Max(0, _position));

                _velocity = currentVelocity;
            }
        }

		var pointOnCurve = Spline.GetPoint(_position);
		var direction = Spline.GetDirection(_position);

		// разворачивает конец направляющей в сторону развития кривой (кривая становится ровнее)
		var lookRotation = Quaternion.LookRotation(Vector3.Cross(direction, Vector3.up));

		// разворачивает точку по кругу для взгляда из разных точек
		var pointRotation = Quaternion.AngleAxis(Angle, new Vector3(1, 0, 0));

        // Angle is applied after the look rotation, so it tilts the camera about its own X axis.
        var cam = GetCamera();
		if (cam != null)
		{
			cam.transform.position = pointOnCurve;
			cam.transform.rotation = lookRotation * pointRotation;
		}
	}

	/// <summary>
	/// Returns false when the point lies in any ignored rect.
	/// </summary>
	private bool CheckTouchBounds(Vector2 touchPosition)
	{
		foreach (var rect in _untouchableScreenRects)
		{
			if (rect.Contains(touchPosition))
				return false;
		}
		return true;
	}

	private void OnGetUntouchableScreenRects(List<Rect> untouchableScreenRects)
	{
		// Stores the caller's list object itself, so later changes to that list take effect here.
		_untouchableScreenRects = untouchableScreenRects;
	}
}
