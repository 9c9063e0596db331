/*
 * Survives scene loads and turns Unity's pause and focus callbacks into one collapse event. The
 * event is true when the app is both paused and unfocused, false when it is running and focused
 * again, and quitting also sends true. The two callbacks can arrive in either order, so each one
 * stores its own flag and checks both.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarx;

namespace UI {

    public class ApplicationCollapseListener : MonoBehaviour
    {
        public const string EVENT_APPLICATION_COLLAPSE = "ApplicationCollapseListener.EventApplicationCollapsing";

        private bool _isPaused;
        private bool _hasFocus;
        private bool _isCollapsed;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            _hasFocus = hasFocus;
            // This path needs _isCollapsed, so regaining focus without an earlier collapse sends
            // nothing.
            if (!_isPaused && _hasFocus && _isCollapsed)
            {
                _isCollapsed = false;
                Debug.Log("[collapse] Application has been unfold");
                CommandsStreams.Main.OnNext(EVENT_APPLICATION_COLLAPSE, false);
            }

            if (_isPaused && !_hasFocus)
            {
                _isCollapsed = true;
                Debug.Log("[collapse] Application has been collapsed");
                CommandsStreams.Main.OnNext(EVENT_APPLICATION_COLLAPSE, true);
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            _isPaused = pauseStatus;
            // Unlike the focus path, this sends false on every unpause with focus, even with no
            // collapse sent before.
            if (!_isPaused && _hasFocus)
            {
                _isCollapsed = false;
                Debug.Log("[collapse] Application has been unfold");
                CommandsStreams.Main.OnNext(EVENT_APPLICATION_COLLAPSE, false);
            }

            if (_isPaused && !_hasFocus)
            {
                _isCollapsed = true;
                Debug.Log("[collapse] Application has been collapsed");
                CommandsStreams.Main.OnNext(EVENT_APPLICATION_COLLAPSE, true);
            }
        }

        private void OnApplicationQuit()
        {
            CommandsStreams.Main.OnNext(EVENT_APPLICATION_COLLAPSE, true);
        }
    }
}
