/*
 * Coroutine yield instruction that waits until the base scene reports it has loaded. It subscribes
 * when constructed. The first BaseLoaded event ends the wait and disposes the subscription, and
 * its firstTime flag is ignored.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx.Subjects;

namespace UI
{
    public class WaitForBaseSceneLoaded : CustomYieldInstruction
    {
        private IDisposable _disposable;
        private bool _keepWaiting = true;

        public override bool keepWaiting
        {
            get { return _keepWaiting; }
        }

        public WaitForBaseSceneLoaded()
        {
            _disposable = CommandsStreams.Main.Subscribe<bool>(
                "ConnectionScreensController.BaseLoaded", OnBaseLoaded);
        }

        private void OnBaseLoaded(bool firstTime)
        {
            Utils.DisposeAndSetNull(ref _disposable);
            _keepWaiting = false;
        }
    }
}
