/*
 * Generic base for globe point controllers of drone points. It passes its arguments to
 * GlobePointController, requires subclasses to report their drone point type, and exposes
 * GetGlobePoint through IDroneGlobePointContainer.
 */
using ServerSide;
using UnityEngine;
using Yarx.Subjects;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.BaseMission
{
    public abstract class DroneGlobePointController<T> : GlobePointController<T>, IDroneGlobePointContainer where T : IInitializablePoint<T>, IUserPoint, new()
    {
        protected DroneGlobePointController(IGlobePointProvider<T> pointProvider, IPointController pointController, ReactiveList<T> points) : base(pointProvider, pointController, points)
        {
        }

        public abstract UserInfoComponents.DronePointType Type { get; }
        
        /// <summary>
        /// The explicit implementation lets callers holding the interface reach the inherited
        /// GetGlobePoint.
        /// </summary>
        GlobePoint IDroneGlobePointContainer.GetGlobePoint(int pointId)
        {
            return GetGlobePoint(pointId);
        }
    }
}
