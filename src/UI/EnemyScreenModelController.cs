/*
 * Screen model controller that reapplies UpdateSettings each time a bot model finishes loading,
 * holding that subscription from Initialize until Dispose.
 */
using System;
using UnityEngine;
using ServerData;
using Assets.Scripts.Common;

namespace UI
{
	public class EnemyScreenModelController : ScreenModelController
	{
		private Yarx.CompositeDisposable _subscriptions;

		public override void Initialize(Camera camera)
		{
			base.Initialize(camera);
			
			// Dropping the old subscription lets Initialize run again without adding duplicate
			// handlers.
			Utils.DisposeAndSetNull(ref _subscriptions);
			_subscriptions = new Yarx.CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<GameObject>("BotModelLoader.OnLoadingFinished", UpdateSettings)
			};
		}
		
		public override void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
