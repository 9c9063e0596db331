/*
 * Gives the prefab for a point whose type is built with new() and then initialized.
 */
using ServerSide;
using ServerData;
using UnityEngine;


namespace UI.Screens.BaseMission
{
    public interface IGlobePointProvider<T> where T : IInitializablePoint<T>, new()
    {
        GameObject GetGlobePointPrefab(T userPoint);
    }
}
