/*
 * Keeps the shared loader screen open while at least one caller holds it. Callers use the static
 * ShowLoader and HideLoader with any object as a handle, and these publish on the main command
 * stream. A live instance, subscribed from its constructor until Dispose, tracks the handles in a
 * set. It opens the loader for the first handle and closes it when the last handle is removed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using UI;
using Yarx;

namespace UI.Screens
{
    public class LoaderScreenController: IDisposable
    {
        const string EVENT_SHOW_LOADER = "LoaderScreenController.eventShowLoader";
        const string EVENT_HIDE_LOADER = "LoaderScreenController.eventHideLoader";

        CompositeDisposable _subscriptions;
        /// <summary>
        /// Because this is a set, showing twice with the same handle needs only one hide, and
        /// hiding an unknown handle changes nothing.
        /// </summary>
        readonly HashSet<object> _lockHandles = new HashSet<object>();

        public LoaderScreenController()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<object, bool>(EVENT_SHOW_LOADER, OnShowLoader),
                CommandsStreams.Main.Subscribe<object>(EVENT_HIDE_LOADER, OnHideLoader)
            };
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public static void ShowLoader(object lockHandle, bool shouldHidePrevScreen = false)
        {
            CommandsStreams.Main.OnNext(EVENT_SHOW_LOADER, lockHandle, shouldHidePrevScreen);
        }

        public static void HideLoader(object lockHandle)
        {
            CommandsStreams.Main.OnNext(EVENT_HIDE_LOADER, lockHandle);
        }

        void OnShowLoader(object lockHandle, bool shouldHidePrevScreen)
        {
            // shouldHidePrevScreen only matters for the first handle, since later handles do not
            // reopen the screen.
            if (_lockHandles.Count == 0)
            {
                UIManager.OpenScreen(ScreenType.Loader, Utils.EmptyContext, shouldHidePrevScreen);
            }
            _lockHandles.Add(lockHandle);
        }

        void OnHideLoader(object lockHandle)
        {
            if (_lockHandles.Remove(lockHandle))
            {
                if (_lockHandles.Count == 0)
                {
                    UIManager.CloseScreen(ScreenType.Loader);
                }
            };
        }
    }
}
