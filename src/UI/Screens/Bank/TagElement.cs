/*
 * Tag that flies toward a centre object. One frame after it is enabled, StartPhysics records the
 * direction to the centre and pushes the tag along it. Entering any trigger not named "Tags" plays
 * Bounce, pushes this tag back and passes the same direction to the other tag's OnBounce. Leaving
 * the "Tags" trigger stops the tag and sends it toward the centre again.
 */
using UnityEngine;
using UnityEngine.UI;


namespace UI.Screens.Bank
{
	public partial class TagElement : TagElementBase
	{
		[SerializeField]
		private GameObject _center;
		[SerializeField]
		private float _moveToCenterForce = 1000f;
		[SerializeField]
		private float _bounceForce = 4500f;

		protected override void StartPhysics()
		{
			base.StartPhysics();
			// The direction is fixed at start and reused by both trigger handlers, even after the
			// tag has moved.
			_directionToCenter         = (_center.transform.position - transform.position).normalized;
			_rigidbody.AddForce(_directionToCenter * GetValueInRandomRange(_moveToCenterForce));
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (other.name == "Tags") return;
			_animator.SetTrigger("Bounce");
			// Unlike the other forces, the bounce force is not randomized: the full 4500 by
			// default is applied opposite to the stored direction.
			_rigidbody.AddForce(_directionToCenter * -_bounceForce);
			TagElementBase tag = other.GetComponentInParent<TagElementBase>();
			tag.OnBounce(_directionToCenter);
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (other.name == "Tags")
			{
				// Velocity is cleared before the new push, so leaving "Tags" replaces the current
				// motion with a fresh randomized push toward the centre.
				_rigidbody.velocity = Vector3.zero;
				_rigidbody.AddForce(_directionToCenter * GetValueInRandomRange(_moveToCenterForce));
			}
		}
	}
}
