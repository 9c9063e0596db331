/*
 * Keeps one globe marker per patrol sector in sync with the user's patrol list. List additions
 * create markers, skipping sectors whose current type is terrorFake; removals and clears destroy
 * them; the show-point command forces a marker for a sector id. Two dictionaries keyed by sector
 * hold the marker and its patrol info and are always changed together. Dispose ends both
 * subscriptions and destroys every marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Patrol;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
namespace UI.Screens.BaseMission
{
	public class PatrolGlobePoints : IDisposable
	{
		public const string EVENT_SHOW_PATROL_POINT = "PatrolGlobePoints.ShowPoint";
		private readonly GameObject _patrolPointPrefab;
		private readonly GlobeUIController _pointController;

		private readonly Dictionary<GlobeSectors, GlobeHex> _patrolPoints = new Dictionary<GlobeSectors, GlobeHex>();
		private readonly Dictionary<GlobeSectors, PatrolInfo> _patrolPointInfos = new Dictionary<GlobeSectors, PatrolInfo>();
		private IDisposable _subscription;

		public PatrolInfo this[GlobeSectors globeSector]
		{
			// Throws KeyNotFoundException for a sector that has no marker.
			get { return _patrolPointInfos[globeSector]; }
		}

		public PatrolGlobePoints(GameObject patrolPointPrefab, GlobeUIController pointController)
		{
			_patrolPointPrefab = patrolPointPrefab;
			_pointController = pointController;

			var userInfo = UserInfo.GetUserInfo();
			_subscription = new CompositeDisposable
			                {
					userInfo.Patrol.Points.Subscribe(UpdatePatrolPoints),
					CommandsStreams.Main.Subscribe<int>(EVENT_SHOW_PATROL_POINT, ShowNewPatrolPoint),
			                };
		}

		private void ShowNewPatrolPoint(int pointId)
		{
			var storage = Storage.GetStorage();
			var userInfo = UserInfo.GetUserInfo();
			var sector = storage.GlobeSectors[pointId];
			// This command path does not apply the terrorFake filter, so it can show a marker that
			// the list handler would skip.
			var patrol = userInfo.Patrol.Points.Find(patrolInfo => patrolInfo.GlobeSector == sector);
			if(patrol != null)
			{
				AddPatrolPoint(sector, patrol);
			}
		}

		private void UpdatePatrolPoints(ReactiveListCommand command, PatrolInfo[] patrol)
		{
			switch(command)
			{
				case ReactiveListCommand.NewList:
				case ReactiveListCommand.Add:
				case ReactiveListCommand.AddRange:
				case ReactiveListCommand.NewElements:
					foreach(var patrolInfo in patrol)
					{
						var sector = patrolInfo.GlobeSector;
						if(sector.GetCurrentType() == GlobePoints.TypeE.terrorFake)
						{
							continue;
						}
						AddPatrolPoint(sector, patrolInfo);
					}
					break;
				case ReactiveListCommand.Remove:
				case ReactiveListCommand.Clear:
					foreach(var patrolInfo in patrol)
					{
						var sector = patrolInfo.GlobeSector;
						// Removals for sectors that never got a marker, such as skipped terrorFake
						// ones, are ignored.
						if(!_patrolPoints.ContainsKey(sector))
						{
							continue;
						}
						_pointController.DestroyPoint(_patrolPoints[sector], true);
						_patrolPoints.Remove(sector);
						_patrolPointInfos.Remove(sector);
					}
					break;
			}
		}

		private void AddPatrolPoint(GlobeSectors sector, PatrolInfo patrolPoint)
		{
			GlobeHex existing;
			// An existing marker for the sector is destroyed before the new one is added, so a
			// sector never has two markers.
			if(_patrolPoints.TryGetValue(sector, out existing))
			{
				_pointController.DestroyPoint(existing, true);
			}
			var point = _pointController.AddPoint(_patrolPointPrefab, sector);
			point.GetComponent<PatrolPointGlobeView>().Initialize(patrolPoint);
			_patrolPoints[sector] = point;
			_patrolPointInfos[sector] = patrolPoint;
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscription);
			// Keys are copied to a list before iterating, and both dictionaries are cleared only
			// after every marker has been destroyed.
			var keyList = _patrolPoints.Keys.ToList();
			foreach(var k in keyList)
			{
				_pointController.DestroyPoint(_patrolPoints[k], true);
			}
			_patrolPoints.Clear();
			_patrolPointInfos.Clear();
		}
	}
}
