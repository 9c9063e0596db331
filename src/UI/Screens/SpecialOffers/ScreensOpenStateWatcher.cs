/*
 * Reports through a callback whether every open screen belongs to a tracked set, and checks again
 * each time the top screen changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Common.Scheduler;
using UI.Screens.Common;

namespace UI.Screens.SpecialOffers
{
    public class ScreensOpenStateWatcher : IDisposable
    {
        private readonly IDisposable _topScreenSubscription;
        private readonly List<ScreenType> _trackingScreens;
        private Action<bool> _onStateChanged;

        public ScreensOpenStateWatcher(List<ScreenType> trackingScreens, Action<bool> onStateChanged)
        {
            _trackingScreens = trackingScreens;
            // The subscription and the first check happen before the callback is stored; the
            // callback is then called once with the initial state.
            _topScreenSubscription = CommandsStreams.Main.Subscribe<ScreenType>("UIManager.EventTopScreenChanged", topScreen => CheckOpenedScreens());
            CheckOpenedScreens();
            _onStateChanged = onStateChanged;
            _onStateChanged.SafeInvoke(IsOpenedOnlyTracked);
        }

        public bool IsOpenedOnlyTracked { get; private set; }

        private void CheckOpenedScreens()
        {
            List<ScreenType> active = UIManager.GetOpenedScreens();
            // All over an empty list is true, so with no screens open the state counts as only
            // tracked.
            var containsAllTrackedScreen = active.All(type => _trackingScreens.Contains(type));
            // The callback runs only when the result changes, so repeated top-screen events with
            // the same result stay silent.
            if (containsAllTrackedScreen != IsOpenedOnlyTracked)
            {
                _onStateChanged.SafeInvoke(containsAllTrackedScreen);
            }

            IsOpenedOnlyTracked = containsAllTrackedScreen;
        }

        public void Dispose()
        {
            if(_topScreenSubscription != null)
            {
                _topScreenSubscription.Dispose();
            }
        }
    }
}
