/*
 * Publishes whether the globe screen is open as a bool stream. It starts at false. On each
 * screen-opened or screen-closed command event, for any screen, it re-reads the globe state from
 * UIManager and pushes it. Dispose ends both subscriptions.
 */
namespace UI
{
    using System;
    using Yarx;
    using Yarx.Subjects;

    public class GoPvpAvailabilityChecker : IDisposable
    {
        public UnityBehavior<bool> IsAvailable;
        private CompositeDisposable _subscriptions;

        public GoPvpAvailabilityChecker()
        {
            // The value stays false until the first screen event arrives, even if the globe is
            // already open.
            this.IsAvailable = new UnityBehavior<bool>(false);

            this._subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ScreenType>(
                    "UIManager.screenOpened", 
                    this.OnScreenOpened),

                CommandsStreams.Main.Subscribe<ScreenType>(
                    "UIManager.screenClosed",
                    this.OnScreenClosed)
            };
        }

        // Private

        private bool IsGlobeScreenVisible()
        {
            return UIManager.IsGlobeOpened();
        }

        private void OnScreenClosed(ScreenType screen)
        {
            this.UpdateAvailability();
        }

        private void OnScreenOpened(ScreenType screen)
        {
            this.UpdateAvailability();
        }

        private void UpdateAvailability()
        {
            this.IsAvailable.OnNext(this.IsGlobeScreenVisible());
        }

        // IDisposable

        public void Dispose()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref this._subscriptions);
        }
    }
}
