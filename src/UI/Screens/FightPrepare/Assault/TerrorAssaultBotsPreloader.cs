/*
 * Loads bot models for the assault transition in response to command-stream events, but only while
 * the component is enabled. A leader event first enables or disables every minion loader based on
 * the leader's HideMinions flag. A minion event then loads only into the loaders that are still
 * enabled. The leader event therefore has to come before the minion event for that flag to take
 * effect.
 */
using Assets.Scripts.Common;
using ServerData;
using UI.Screens.FightPrepare.Transition;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare.Assault
{
	public class TerrorAssaultBotsPreloader : MonoBehaviour
	{
		public const string EVENT_PRELOAD_LEADER_MODEL = "TerrorAssaultBotsPreloader.PreloadLeaderModel";
		public const string EVENT_PRELOAD_MINION_MODELS = "TerrorAssaultBotsPreloader.PreloadMinionModels";

		[SerializeField] private TransitionBotModelLoader _leaderLoader;
		[SerializeField] private TransitionBotModelLoader[] _minionLoader;

		private CompositeDisposable _subscriptions;

		private void OnEnable()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<Units>(EVENT_PRELOAD_LEADER_MODEL, OnPreloadLeaderModel),
				CommandsStreams.Main.Subscribe<Units>(EVENT_PRELOAD_MINION_MODELS, OnPreloadMinionModels)
			};
		}

		private void OnPreloadLeaderModel(Units leaderUnit)
		{
			foreach (TransitionBotModelLoader modelLoader in _minionLoader)
			{
				modelLoader.Enabled = !leaderUnit.HideMinions;
			}

			PreloadModel(_leaderLoader, leaderUnit, true);
		}
		
		private void OnPreloadMinionModels(Units minionUnit)
		{
			foreach (TransitionBotModelLoader modelLoader in _minionLoader)
			{
				PreloadModel(modelLoader, minionUnit);
			}
		}
		
		/// <summary>
		/// Any loader with Enabled false is skipped, and that includes the leader loader.
		/// </summary>
		private void PreloadModel(TransitionBotModelLoader loader, Units unit, bool isLeader = false)
		{
			if (loader.Enabled == false)
				return;
			
			loader.Load(unit, isLeader);
		}

		/// <summary>
		/// Disposing here unsubscribes both events, so a disabled object ignores preload requests.
		/// </summary>
		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
