/*
 * Mirrors the user's reactive stash list onto globe markers, all built from one stash prefab.
 * Points are created and destroyed through the shared IPointController and are tracked by stash id
 * for GetGlobePoint. After every handled list change it publishes
 * "DronesServerInformations.Updated" on the main command stream, which StashScreen listens to in
 * order to refresh its view.
 */
namespace UI.Screens.BaseMission {
	using System;
	using System.Collections.Generic;

	using ServerData;

	using ServerSide;

	using UnityEngine;

	public class StashesPoints : IDisposable, IPointContainer{
		Yarx.CompositeDisposable _subscriptions;

		IPointController _pointController;

		GameObject _stashPrefab;

		Dictionary<int, GlobePoint> _globePointByStashId = new Dictionary<int, GlobePoint>();

		public StashesPoints(UserInfo userInfo, GameObject stashPrefab, IPointController pointController){
			_stashPrefab = stashPrefab;
			_pointController = pointController;
			_subscriptions = new Yarx.CompositeDisposable(
				userInfo.Stashes.StashInfos.Subscribe(StashesUpdated));
		}

		/// <summary>
		/// Add, AddRange and NewList add points. Remove destroys the listed stashes' points. Clear
		/// destroys all tracked points.
		/// </summary>
		void StashesUpdated(Yarx.Subjects.ReactiveListCommand command, StashInfo[] points){
			switch (command){
				case Yarx.Subjects.ReactiveListCommand.NewList:
				case Yarx.Subjects.ReactiveListCommand.Add:
				case Yarx.Subjects.ReactiveListCommand.AddRange:
					OnStashesAdded(points);
					break;
				case Yarx.Subjects.ReactiveListCommand.Remove:
					OnStashesRemoved(points);
					break;
				case Yarx.Subjects.ReactiveListCommand.Clear:
					foreach (GlobePoint globePoint in _globePointByStashId.Values){
						_pointController.DestroyPoint(globePoint, true);
					}

					_globePointByStashId.Clear();
					break;
				default:
					throw new ArgumentOutOfRangeException("command", command, null);
			}

			// Published after every handled command, including Clear. Unknown commands throw
			// first, so they never publish.
			CommandsStreams.Main.OnNext("DronesServerInformations.Updated");
		}

		void OnStashesAdded(StashInfo[] stashes){
			var storage = Storage.GetStorage();
			for (int i = 0; i < stashes.Length; i++){
				StashInfo stash = stashes[i];
				// A null prefab means no stash points are ever created. Stashes whose PointId is
				// missing from storage are skipped.
				if (_stashPrefab != null && storage.GlobePoints.ContainsKey(stash.PointId)){
					GlobePoint globePoint = _pointController.AddPoint(_stashPrefab, storage.GlobePoints[stash.PointId]);
					_globePointByStashId[stash.Id] = globePoint;
				}
			}
		}

		void OnStashesRemoved(StashInfo[] stashes){
			for (int i = 0; i < stashes.Length; i++){
				StashInfo stash = stashes[i];
				if (_globePointByStashId.ContainsKey(stash.Id)){
					_pointController.DestroyPoint(_globePointByStashId[stash.Id], true);
					_globePointByStashId.Remove(stash.Id);
				}
			}
		}

		#region IDisposable implementation

		public void Dispose(){
			_subscriptions.Dispose();
		}

		#endregion

		/// <summary>
		/// Returns null when the stash has no tracked point.
		/// </summary>
		public GlobePoint GetGlobePoint(int stashId){
			return _globePointByStashId.ContainsKey(stashId) ? _globePointByStashId[stashId] : null;
		}
	}
}
