/*
 * Popup that lists the base defence history entries passed in its context. It picks an animator
 * state from the entry count and rebuilds the item list. Each row is bound to its entry and to a
 * profile button for its attacker, and the list is cleared when the popup is disabled.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using static ServerSide.BaseDefenceHistory;
using UI.Screens.AnotherPlayerProfile;
using UnityEngine;
using UnityEngine.UI;
namespace UI.Screens.BaseDefence
{
	[UiScreen(Type = ScreenType.BaseDefenceHistoryPopup)]
	public class BaseDefenceHistoryPopup : MonoBehaviour, IInitWithContext
	{
		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private ContainerManager _container;

		public void InitWithContext(object context)
		{
			var storage = Storage.GetStorage();

			var items = context.GetFromContext<List<BaseDefenceHistoryItem>>();

			// AttackState is the entry count minus one, clamped to 0..3: one entry gives 0, three
			// give 2, and five or more give 3.
			_animator.SetInteger("AttackState", Mathf.Clamp(items.Count - 1, 0, 3));
			_container.Clear();
			_container.FillWithItems(items, (item, itemGo) =>
			                                {
				                                itemGo.GetComponent<BaseDefenceHistoryScreenItem>()
				                                      .Init(storage, item);
				                                itemGo.GetComponent<ShowAnotherPlayerProfileButton>().Initialize(item.AttackerId.ToString(), false);
			                                });
			// The size fitter is switched off and switched back on from a coroutine started here,
			// so the layout is rebuilt around the newly created rows.
			var fitter = _container.Container.GetComponent<ContentSizeFitter>();
			fitter.enabled = false;
			StartCoroutine(Utils.CreateEnumerator(() => { fitter.enabled = true; }));
		}

		private void OnDisable()
		{
			_container.Clear();
		}
	}
}
