/*
 * Picks the globe marker prefab for terror points and failed terrors. It looks the terror up in
 * storage by id and returns the prefab of the first FractionPoints entry whose Id matches the
 * terror's fraction id.
 */
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
namespace UI.Screens.BaseMission
{
	public class TerrorGlobePointProvider : IGlobePointProvider<TerrorInfo.TerrorPoint>,
	                                        IGlobePointProvider<FailedTerrorInfo>
	{
		private readonly FractionPoints[] _fractionPoints;

		public TerrorGlobePointProvider(FractionPoints[] fractionPoints)
		{
			_fractionPoints = fractionPoints;
		}

		public GameObject GetGlobePointPrefab(TerrorInfo.TerrorPoint terrorPoint)
		{
			var storage = Storage.GetStorage();
			var terror = storage.Terrors[terrorPoint.Id];
			return GetFractionPointPrefab(terror);
		}

		public GameObject GetFractionPointPrefab(Terror terror)
		{
			var fractionId = terror.Fraction;
			foreach(var fractionPoint in _fractionPoints)
			{
				if(fractionPoint.Id == fractionId.Id)
				{
					return fractionPoint.Prefab;
				}
			}
			// When no entry matches, it logs an error and returns null, so callers receive no
			// prefab.
			Debug.LogError("Cant find terror point for fractionId = " + fractionId.Id);
			return null;
		}

		public GameObject GetGlobePointPrefab(FailedTerrorInfo userPoint)
		{
			var storage = Storage.GetStorage();
			var terror = storage.Terrors[userPoint.TerrorId];
			return GetFractionPointPrefab(terror);
		}
	}
}
