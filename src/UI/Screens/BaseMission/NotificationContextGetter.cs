/*
 * Abstract component that supplies an object array as context on request.
 */
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public abstract class NotificationContextGetter : MonoBehaviour
    {
        public abstract object[] GetContext();
    }
}
