/*
 * Screen that takes a context holding a globe sector, looks up the user's mine at that sector and
 * shows the mine's money type, its distance in kilometres and whether the helicopter can reach it.
 * The context-to-mine lookup feeds Initialize through an observable subscription that lasts as
 * long as the component.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Tools;
using UI.Tournament;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;
using Yarx.Extentions.Triggers;


namespace UI.Screens.Mine
{
	[UiScreen(Type = ScreenType.UnreachableMine)]
	public class UnreachableMineScreen : ObservableInitWithContextTrigger
	{
		[SerializeField] private Animator _animator;
		[SerializeField] private Text _distanceToBase;

		private void Awake()
		{
			InitWithContextAsObservable()
				.Select(GetMine)
				.Subscribe(Initialize)
				.WhileAlive(this);
		}

		private void Initialize(MineInfo mineInfo)
		{
			Storage storage = Storage.GetStorage();
			GlobeSectors globeSector = storage.GlobeSectors[mineInfo.GlobePointId];
			int modifiedDistance = HelicopterUtils.GetHelicopterModifiedDistance();
			// Out of range only when the modified distance is strictly less than the sector's
			// distance; e.g. 40 against 50 is out of range, while 50 against 50 is not.
			bool isOutOfRange = modifiedDistance < globeSector.Distance;

			_animator.SetInteger("Type", mineInfo.MoneyCode);
			_animator.SetBool("isOutOfRange", isOutOfRange);
			_distanceToBase.text = globeSector.Distance + " " + GeneratorUtils.GetPhrase(storage, "KilometeresText");
		}

		private MineInfo GetMine(object context)
		{
			GlobeSectors globePoint = context.GetFromContext<GlobeSectors>();
			UserInfo userInfo = UserInfo.GetUserInfo();
			MineInfo mineInfo = userInfo.Mines.UserPointByGlobePointId[globePoint.Id];

			return mineInfo;
		}
	}
}
