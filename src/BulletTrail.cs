/*
 * Draws a bullet trail as a three-point Line whose finish point follows this object while the
 * start point stays where Init placed it. Update either fades the trail through the Alpha curve or
 * shrinks it by sliding the start point toward the finish point. It can also update texture tiling
 * and scroll, and destroys the object when the fade ends if Autodestruct is set.
 */
using UnityEngine;

[RequireComponent(typeof(Line))]
public class BulletTrail : MonoBehaviour
{
	private Line _line;

	private Line.Point StartPoint { get { return _line.Points[0]; } }
	private Line.Point MiddlePoint { get { return _line.Points[1]; } }
	private Line.Point FinishPoint { get { return _line.Points[2]; } }

	private float _timer;


	public float Width = 1f;
	public float TailMaxLength = 1f;
	public Color Color;
	public bool AlphaOnStart;
	public AnimationCurve Alpha;

	public bool UseTiling;
	public float TilingToWorldScale = 1f;

	public bool UseOffset;
	public float OffsetSpeed;

	public FadeType Fade;
	public float FadeSizeSpeed = 1f;
	public float FadeSizeDelay = .5f;

	public bool Autodestruct = true;


	public enum FadeType
	{
		Alpha,
		Size
	}

	private void Start()
	{
		// On the first activation both OnEnable and Start call Init, but clearing the points first
		// keeps the line at exactly three points.
		Init();
	}

	void OnEnable()
	{
		Init();
	}

	void Update()
	{
		switch (Fade)
		{
			case FadeType.Alpha:
			{
				// With AlphaOnStart off, every frame the object moves resets the timer, so the
				// fade only begins once it stops.
				if (AlphaOnStart == false && FinishPoint.Position != transform.position)
				{
					_timer = 0;
					FinishPoint.Position = transform.position;
				}

				if (Alpha != null && Alpha.length > 0)
				{
					_timer += Time.deltaTime;

					float alpha = Alpha.Evaluate(_timer);
					FinishPoint.Color.a  = alpha;
					MiddlePoint.Color.a = alpha;

					var endTime = Alpha.keys[Alpha.length - 1].time; 
					if (_timer >= endTime && Autodestruct)
					{
						Destroy(gameObject);
					}
				}
				break;
			}
			case FadeType.Size:
			{
				if (FinishPoint.Position != transform.position)
				{
					_timer = 0;
					FinishPoint.Position = transform.position;
				}

				var difference = FinishPoint.Position - StartPoint.Position;
					
				_timer += Time.deltaTime;

				if (_timer >= FadeSizeDelay)
				{
					var newLength = FadeSizeSpeed * Time.deltaTime;
					// Clamping to the remaining span keeps the start point from overshooting the
					// finish point.
					newLength = Mathf.Min(newLength, Vector3.Distance(StartPoint.Position, FinishPoint.Position));
					StartPoint.Position += difference.normalized * newLength;

					// difference was measured before this frame's move, so destruction comes one
					// frame after the span reaches zero.
					if (difference.magnitude <= float.Epsilon && Autodestruct)
					{
						Destroy(gameObject);
					}

					if (UseOffset)
					{
						_line.Offset += new Vector2(TilingToWorldScale * newLength, 0);
					}
				}

				// The middle point sits at 30% of the span, capped at TailMaxLength: a 2-unit span
				// puts it 0.6 from the start, while a 10-unit span with TailMaxLength 1 puts it 1
				// unit from the start.
				if (difference.magnitude * 0.3f < TailMaxLength)
				{
					MiddlePoint.Position = StartPoint.Position + difference * .3f;
				} 
				else
				{
					MiddlePoint.Position = StartPoint.Position + difference.normalized * TailMaxLength;
				}
				break;
			}
		}

		if (UseTiling)
		{
			var length = Vector3.Distance(StartPoint.Position, transform.position);
			_line.Tiling = new Vector2(length * TilingToWorldScale, 1);
		}

		if (UseOffset)
		{
			_line.Offset += new Vector2(OffsetSpeed * Time.deltaTime, 0);
		}
	}

	void Init()
	{
		_timer = 0;
			
		_line = GetComponent<Line>();
		_line.Points.Clear();

		Color cl = Color;
		cl.a = 0;

		_line.Points.Add(new Line.Point(transform.position, cl, Width));
		_line.Points.Add(new Line.Point(transform.position, Color, Width));
		_line.Points.Add(new Line.Point(transform.position, Color, Width));
	}
}
