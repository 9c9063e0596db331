/*
 * Shared setup for mine screen panels. Intialize stores the passed services, looks up the user's
 * mine for the globe point and the depth skills, and opens a fresh subscription set that
 * subclasses add to. When a state stream is given, its values are routed to the overridable
 * OnMineStateChanged. Disabling the component disposes the set.
 */
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Assets.Scripts.Common;

namespace UI.Screens.Mine
{
	public abstract class MineScreenComponentBase : MonoBehaviour
	{
		protected Storage _storage;
		protected UserInfo _userInfo;
		protected GlobePoints _globePoints;
		protected MineInfo _mineInfo;
		protected UserDepthSkills _mineSkillsContainer;
		protected UnityBehavior<MineScreenState> _mineState;
		protected CompositeDisposable _subscriptions;

		public virtual void Intialize(
			Storage storage,
			UserInfo userInfo,
			GlobePoints globePoints,
			UnityBehavior<MineScreenState> mineState)
		{
			_mineState = mineState;
			_globePoints = globePoints;
			_userInfo = userInfo;
			_storage = storage;
			_mineInfo = userInfo.Mines.UserPointByGlobePointId[_globePoints.Id];
			_mineSkillsContainer = userInfo.UserDepthSkills;
			// Disposing any earlier set first lets Intialize run repeatedly without keeping old
			// subscriptions alive.
			Utils.DisposeAndSetNull(ref _subscriptions);
			_subscriptions = new CompositeDisposable();

			// A null stream is allowed, as the under-attack screen passes; no state callbacks
			// happen then.
			if (_mineState != null)
			{
				_subscriptions.Add(_mineState.Subscribe(OnMineStateChanged));
			}
		}

		protected virtual void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		protected virtual void OnMineStateChanged(MineScreenState currentState)
		{

		}
	}
}
