/*
 * Picks the globe prefab to spawn for a mine by its resource code, using a lookup built from an
 * inspector list of code and prefab pairs.
 */
using System.Collections.Generic;
using ServerSide.UserInfoComponents;
using Tools;
using UnityEngine;

namespace UI.Screens.BaseMission
{
[System.Serializable]
public class MinePointPrefab
{
    [SerializeField] private GameObject prefab;
    [SerializeField] private int resourceCode;
    
    public GameObject Prefab => prefab;

    public int ResourceCode => resourceCode;
}

public class MinePointProvider : IGlobePointProvider<MineInfo>
{
    private Dictionary<int, GameObject> _minePointPrefabByResourceCode = new Dictionary<int, GameObject>();
    
    public MinePointProvider(List<MinePointPrefab> minePoints)
    {
        for (var i = 0; i < minePoints.Count; i++)
        {
            MinePointPrefab minePoint = minePoints[i];
            // If a resource code repeats, the prefab listed last is kept.
            _minePointPrefabByResourceCode[minePoint.ResourceCode] = minePoint.Prefab;
        }
    }

    public GameObject GetGlobePointPrefab(MineInfo userPoint)
    {
        // The lookup uses the mine's MoneyCode; an unknown code logs a warning and returns null,
        // and GlobePointController spawns nothing for a null prefab.
        if (_minePointPrefabByResourceCode.ContainsKey(userPoint.MoneyCode))
        {
            return _minePointPrefabByResourceCode[userPoint.MoneyCode];
        }
        Debug.LogWarning("Cant find mine point on globe prefab, for code = " + userPoint.MoneyCode);
        return null;
    }

}
}
