/*
 * Keeps an enemy base marker's animator in step with its data. IsReachable comes from the base's
 * globe sector checked against the current user, and Revenge from the base info. The state is
 * refreshed on Initialize, on enable and on each helicopter upgrade command received while
 * enabled.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
namespace UI.Screens.BaseMission
{
	public class GlobeEnemyBasePoint : MonoBehaviour
	{
		private EnemyBaseInfo _enemyBaseInfo;
		private CompositeDisposable _subscriptions;
		public void Initialize(EnemyBaseInfo enemyBaseInfo)
		{
			_enemyBaseInfo = enemyBaseInfo;
			UpdateState();
		}

		public void OnEnable()
		{
			UpdateState();
			_subscriptions = new CompositeDisposable
			                 {
					CommandsStreams.Main.Subscribe("HelicopterHangarModelLoader.OnEvoUpgrade", OnHelicopterUpgrade),
		                       };
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnHelicopterUpgrade()
		{
			UpdateState();
		}

		private void UpdateState()
		{
			var animator = GetComponentInChildren<Animator>();
			// Without base info nothing is set, so an OnEnable that runs before Initialize leaves
			// the animator unchanged.
			if(animator != null && _enemyBaseInfo != null)
			{
				var userInfo = UserInfo.GetUserInfo();
				var storage = Storage.GetStorage();
				var point = storage.GlobeSectors[_enemyBaseInfo.GlobePointId];
				animator.SetBool("IsReachable", point.IsReachable(userInfo));
				animator.SetBool("Revenge",_enemyBaseInfo.IsRevenge);
			}
		}
	}
}
