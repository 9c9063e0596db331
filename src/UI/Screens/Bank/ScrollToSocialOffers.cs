/*
 * Button that jumps the bank scroll view to its end, and hides itself once the last social offer
 * (TargetOffer, set by BankScreen) is within view. Visibility is rechecked on Start and on every
 * scroll change.
 */
using System;
using JetBrains.Annotations;
using UIExtension.Controllers;
using UnityEngine;


namespace UI.Screens.Bank
{
	public class ScrollToSocialOffers : MonoBehaviour
	{
		[SerializeField]
		private ScrollRectSnap _scrollRect;

		[NonSerialized]
		public Transform TargetOffer;

		private void Start()
		{
			// The listener is removed only in OnDestroy, so it keeps firing while this object is
			// inactive, and scrolling back can show the button again.
			_scrollRect.onValueChanged.AddListener(OnScrollChanged);
			UpdateVisibility();
		}

		private void OnDestroy()
		{
			_scrollRect.onValueChanged.RemoveListener(OnScrollChanged);
		}

		private void OnScrollChanged(Vector2 scroll)
		{
			UpdateVisibility();
		}

		[UsedImplicitly]
		public void Scroll()
		{
			_scrollRect.JumpToEnd();
		}

		private void UpdateVisibility()
		{
			if (TargetOffer != null)
			{
				var targetPosInViewportSpace = _scrollRect.viewport.InverseTransformPoint(TargetOffer.position);
				// Stays visible while the target's x in viewport space is greater than the width
				// times pivot.x. With a centred pivot and an 800-wide viewport, the button shows
				// while the target sits beyond x = 400, past the right edge.
				gameObject.SetActive(targetPosInViewportSpace.x > _scrollRect.viewport.rect.size.x * _scrollRect.viewport.pivot.x);
			}
		}
	}
}
