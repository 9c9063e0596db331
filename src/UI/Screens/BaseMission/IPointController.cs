/*
 * Adds a globe point from a prefab and a storage point, and destroys one.
 */
namespace UI.Screens.BaseMission
{
    public interface IPointController
    {
        void DestroyPoint(GlobePoint point, bool changePosition = true);

        GlobePoint AddPoint(UnityEngine.GameObject prefab, ServerData.GlobePoints storagePoint);
    }
}
