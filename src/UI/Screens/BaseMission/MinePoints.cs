/*
 * Mirrors the user's reactive mine list onto globe markers. The constructor builds a prefab lookup
 * keyed by resource code and then subscribes to the mine list. Each list command creates or
 * destroys points through the shared IPointController and keeps a map from mine id to the created
 * GlobePoint, which GetGlobePoint reads. Dispose only ends the subscription and leaves any created
 * points in place.
 */
namespace UI.Screens.BaseMission {
	using System;
	using System.Collections.Generic;

	using ServerData;

	using ServerSide;

	using UnityEngine;

	public class MinePoints : IDisposable, IPointContainer{
		Yarx.CompositeDisposable _subscriptions;

		IPointController _pointController;
		
		/// <summary>
		/// Filled once in the constructor. If two entries share a ResourceCode, the later one
		/// overwrites the earlier.
		/// </summary>
		Dictionary<int, GameObject> _minePointPrefabByResourceCode = new Dictionary<int, GameObject>();

		/// <summary>
		/// Holds only the mines that actually got a point. Mines skipped on add never appear here,
		/// so removal ignores them.
		/// </summary>
		Dictionary<int, GlobePoint> _globePointByMineId = new Dictionary<int, GlobePoint>();
		
		public MinePoints(UserInfo userInfo, List<MinePointPrefab> minePoints, IPointController pointController){
			_pointController = pointController;
			for (int i = 0; i < minePoints.Count; i++){
				MinePointPrefab minePointPrefab = minePoints[i];
				_minePointPrefabByResourceCode[minePointPrefab.ResourceCode] = minePointPrefab.Prefab;
			}

			// The prefab map is filled before subscribing, so any mines delivered through the
			// subscription can already find their prefab.
			_subscriptions = new Yarx.CompositeDisposable(
				userInfo.Mines.MinesList.Subscribe(MinesUdated));
		}

		/// <summary>
		/// NewList is handled the same as Add and AddRange, as an addition of the given mines.
		/// Clear destroys every tracked point before emptying the map. Any other command throws.
		/// </summary>
		void MinesUdated(Yarx.Subjects.ReactiveListCommand command, ServerSide.UserInfoComponents.MineInfo[] points){
			switch (command){
				case Yarx.Subjects.ReactiveListCommand.NewList:
				case Yarx.Subjects.ReactiveListCommand.Add:
				case Yarx.Subjects.ReactiveListCommand.AddRange:
					OnMinesAdded(points);
					break;
				case Yarx.Subjects.ReactiveListCommand.Remove:
					OnMinesRemoved(points);
					break;
				case Yarx.Subjects.ReactiveListCommand.Clear:
					foreach (GlobePoint globePoint in _globePointByMineId.Values){
						_pointController.DestroyPoint(globePoint, true);
					}

					_globePointByMineId.Clear();
					break;
				default:
					throw new ArgumentOutOfRangeException("command", command, null);
			}
		}

		void OnMinesAdded(ServerSide.UserInfoComponents.MineInfo[] mineInfos){
			var storage = Storage.GetStorage();
			for (int i = 0; i < mineInfos.Length; i++){
				ServerSide.UserInfoComponents.MineInfo mineInfo = mineInfos[i];
				GameObject minePointPrefab = GetMinePoint(mineInfo.MoneyCode);
				// A mine is skipped if no prefab matches its MoneyCode or if storage has no globe
				// point for its PointId. Its MoneyCode is looked up in the map that is keyed by
				// the prefabs' ResourceCode.
				if (minePointPrefab != null && storage.GlobePoints.ContainsKey(mineInfo.PointId)){
					GlobePoint globePoint = _pointController.AddPoint(minePointPrefab, storage.GlobePoints[mineInfo.PointId]);
					// The indexer assignment means a repeated mine id replaces the stored point.
					_globePointByMineId[mineInfo.Id] = globePoint;
					// The spawned prefab is expected to carry a GlobeMinePoint component, which
					// receives the mine's data.
					globePoint.GetComponent<GlobeMinePoint>().Initialize(mineInfo);
				}
			}
		}

		void OnMinesRemoved(ServerSide.UserInfoComponents.MineInfo[] mineInfos){
			for (int i = 0; i < mineInfos.Length; i++){
				ServerSide.UserInfoComponents.MineInfo mineInfo = mineInfos[i];
				// Only ids with a tracked point are destroyed. Other ids are ignored.
				if (_globePointByMineId.ContainsKey(mineInfo.Id)){
					_pointController.DestroyPoint(_globePointByMineId[mineInfo.Id], true);
					_globePointByMineId.Remove(mineInfo.Id);
				}
			}
		}

		GameObject GetMinePoint(int resourceCode){
			if (_minePointPrefabByResourceCode.ContainsKey(resourceCode)){
				return _minePointPrefabByResourceCode[resourceCode];
			}

			Debug.LogWarning("Cant find mine point on globe prefab, for code = " + resourceCode);
			return null;
		}

		#region IDisposable implementation

		public void Dispose(){
			_subscriptions.Dispose();
		}

		#endregion

		/// <summary>
		/// Returns null when no point is tracked for the given id.
		/// </summary>
		public GlobePoint GetGlobePoint(int stashId){
			return _globePointByMineId.ContainsKey(stashId) ? _globePointByMineId[stashId] : null;
		}
	}
}
