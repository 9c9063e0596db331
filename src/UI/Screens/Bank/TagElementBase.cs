/*
 * Shared base for the bouncing tags. Awake caches the animator and rigidbody and sizes every child
 * BoxCollider2D to its RectTransform. OnEnable schedules StartPhysics for the next frame;
 * StartPhysics sets the mass before subclasses add their forces. GetValueInRandomRange scales a
 * force by a random factor between the serialized minimum and maximum.
 */
using Common.Scheduler;
using UnityEngine;


namespace UI.Screens.Bank
{
	public abstract class TagElementBase : MonoBehaviour
	{
		protected Rigidbody2D _rigidbody;
		protected Animator _animator;

		[SerializeField]
		private float _minRandomRange = 0.5f;
		[SerializeField]
		private float _maxRandomRange = 1f;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
			_rigidbody = GetComponent<Rigidbody2D>();
			FitColliders();
		}

		private void FitColliders()
		{
			var colliders = GetComponentsInChildren<BoxCollider2D>();
			foreach (var boxCollider in colliders)
			{
				var rect = boxCollider.transform as RectTransform;
				boxCollider.size = rect.rect.size;
			}
		}

		protected void OnEnable()
		{
			// Physics starts one frame after enabling, through the scheduler, rather than inside
			// OnEnable itself.
			IScheduledAction action = ScheduledActionFactory.CreateNextFrameAction(StartPhysics);
			CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", action);
		}

		protected virtual void StartPhysics()
		{
			// Mass is set inversely to scale: a scale of 0.5 gives mass 2, and a scale of 2 gives
			// mass 0.5.
			_rigidbody.mass = 1/transform.lossyScale.x;
		}

		protected float GetValueInRandomRange(float value)
		{
			// With the defaults of 0.5 to 1, a value of 1000 becomes a random force between 500
			// and 1000.
			return Random.Range(_minRandomRange, _maxRandomRange) * value;
		}

		public virtual void OnBounce(Vector3 direction)
		{
		}
	}
}
