/*
 * Chooses the globe point prefab for a failed terror. It looks up the terror in storage and
 * matches the terror type's Complexity against the configured TerrorLevel entries.
 */
using ServerData;
using ServerSide;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class FailedTerrorGlobePointProvider : IGlobePointProvider<FailedTerrorInfo>
    {
        private readonly GlobeUIController.TerrorPointItem[] _terrorPoints;

        public FailedTerrorGlobePointProvider(GlobeUIController.TerrorPointItem[] terrorPoints)
        {
            _terrorPoints = terrorPoints;
        }

        public GameObject GetGlobePointPrefab(FailedTerrorInfo failedTerror)
        {
            var storage = Storage.GetStorage();
            var terror = storage.Terrors[failedTerror.TerrorId];
            var terrorType = terror.Type;
            // The first entry whose level matches wins; if none matches, the error is logged and
            // null goes back to the caller.
            foreach (var terrPoint in _terrorPoints)
            {
                if (terrPoint.TerrorLevel == terrorType.Complexity)
                {
                    return terrPoint.PointPrefab;
                }
            }

            Debug.LogError("Cant find terror point for copmlexity = " + terrorType.Complexity);
            return null;
        }
    }
}
