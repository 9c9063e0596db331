/*
 * Shows the user's enemy bases as globe points, building every point from one prefab through a
 * SimplePointProvider and initializing in its constructor.
 */
using ServerSide;
using Yarx.Subjects;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class EnemyBasesGlobePoints : GlobePointController<EnemyBaseInfo>
    {
        private GameObject _pointPrefab;

        public EnemyBasesGlobePoints(GameObject pointPrefab, IPointController pointController,
            ReactiveList<EnemyBaseInfo> points) : base(
            new SimplePointProvider<EnemyBaseInfo>(pointPrefab), pointController, points)
        {
            Initialize();
        }
    }
}
