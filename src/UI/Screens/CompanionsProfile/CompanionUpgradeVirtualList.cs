/*
 * Virtual list of the user's companions that keeps one selected companion and passes it to each
 * row it draws, next to that row's own companion. The selection starts as the equipped companion,
 * or else the first owned one. While the list is enabled, it then follows
 * "CompanionItemInList.selected" commands.
 */
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;

namespace UI.Screens.CompanionsProfile
{
	public class CompanionUpgradeVirtualList : UIExtension.Controllers.VirtualList
	{
		protected CompositeDisposable _subscriptions;

		public CompanionInfo SelectedCompanion;

		protected virtual void OnEnable()
		{
			UserInfo userInfo = UserInfo.GetUserInfo();
			SelectedCompanion = userInfo.GetEquippedCompanion();
			// With no companion equipped and none owned, SelectedCompanion stays null, and rows
			// receive null as the selection.
			if (SelectedCompanion == null && userInfo.Companions.Count > 0)
			{
				SelectedCompanion = userInfo.Companions.First();
			}
			SetAdapter(new CompanionAdapter(UserInfo.GetUserInfo()));
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<CompanionInfo>("CompanionItemInList.selected", delegate(CompanionInfo info)
				{
					// Only the field changes here; a row sees the new selection when UpdateItem
					// next runs for it.
					SelectedCompanion = info;
				})
			};
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		protected override void UpdateItem(GameObject go, object data)
		{
			go.GetComponent<CompanionItemInList>().UpdateContent(data as CompanionInfo, SelectedCompanion);
		}

		protected override void RepaintItem(GameObject item, float value)
		{
			item.GetComponent<CanvasGroup>().alpha = value;
		}
	}
}
