using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI
{
    /// <summary>
    /// Opens the base-defence menu when the polygon's holographic table is tapped, and closes it on the menu's close
    /// or the back button.
    /// </summary>
    public class PolygonManager : MonoBehaviour
    {
        public const string EVENT_OPEN = "PolygonManager.Open";
        public const string EVENT_CLOSE = "PolygonManager.Close";

        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(EVENT_OPEN, () => UIManager.OpenScreen(ScreenType.BaseDefenceMenu, null, true)),
                CommandsStreams.Main.Subscribe(EVENT_CLOSE, () => UIManager.CloseScreen(ScreenType.BaseDefenceMenu))
            };
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
