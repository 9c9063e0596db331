/*
 * Maps drone target kinds to the server data keys that hold a target id, and reads the target kind
 * and id of a drone from its data.
 */
using System.Collections.Generic;
using AmfData;
using UnityEngine;

namespace ServerSide.UserInfoComponents
{
    public static class DroneTargetHelper
    {
        public static int GetDroneTargetId(Dictionary<string, object> data, DronePointType droneTarget)
        {
            // None has no key and gives -1; a known kind whose key is absent is parsed with 0 as
            // the default.
            if (_droneTargetsKey.ContainsKey(droneTarget))
                return BaseComponentInfo.ParseInt(data, _droneTargetsKey[droneTarget], 0);
            return -1;
        }

        public static DronePointType GetDroneTarget(Dictionary<string, object> data)
        {
            // The checks run in a fixed order, so data holding several id keys resolves to Mine
            // first, then Stash, then FailedTerror.
            if (data.ContainsKey(_droneTargetsKey[DronePointType.Mine]))
                return DronePointType.Mine;
            if (data.ContainsKey(_droneTargetsKey[DronePointType.Stash]))
                return DronePointType.Stash;
            if (data.ContainsKey(_droneTargetsKey[DronePointType.FailedTerror]))
                return DronePointType.FailedTerror;
            return DronePointType.None;
        }

        static readonly Dictionary<DronePointType, string> _droneTargetsKey = new Dictionary<DronePointType, string>
                                                 {
                                                     {DronePointType.Mine, "mineId"},
                                                     {DronePointType.Stash, "stashId"},
                                                     {DronePointType.FailedTerror, "failedTerrorId"}
                                                 };
    }
}
