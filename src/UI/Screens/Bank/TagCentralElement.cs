/*
 * Central tag held near a centre point. Every frame, if the tag is farther from the centre than
 * its scaled radius, it receives a randomized pull toward the centre. When another tag hits it, it
 * plays the Bounce trigger and is pushed along the direction it was given, with randomized force.
 */
using UnityEngine;
using UnityEngine.UI;


namespace UI.Screens.Bank
{
	public class TagCentralElement : TagElementBase
	{
		[SerializeField]
		private RectTransform _center;
		[SerializeField]
		private float _returnForce = 50f;
		[SerializeField]
		private float _bounceForce = 1500f;
		[SerializeField]
		private float _centerRadius = 5f;

		public override void OnBounce(Vector3 direction)
		{
			base.OnBounce(direction);
			_animator.SetTrigger("Bounce");
			_rigidbody.AddForce(direction * GetValueInRandomRange(_bounceForce));
		}

		private void Update()
		{
			// The radius is scaled by lossyScale.x, so a radius of 5 at scale 0.5 becomes 2.5
			// world units. The pull is applied once per frame for as long as the tag stays
			// outside.
			if (Vector3.Distance(_center.position, transform.position) > _centerRadius * transform.lossyScale.x)
			{
				var directionToCenter = (_center.position - transform.position).normalized;
				_rigidbody.AddForce(directionToCenter * GetValueInRandomRange(_returnForce));
			}
		}

	}
}
