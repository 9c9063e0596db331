/*
 * Declares a disposable tween that can be tied to a Component and stopped. OnComplete and
 * OnTerminate return ITween, so the calls can be chained.
 */
using System;
using UnityEngine;

namespace Common.Tweening
{
    public interface ITween : IDisposable
    {
        void AddTo(Component component);

        void Stop();

        ITween OnComplete(Action onComplete);

        ITween OnTerminate(Action onTerminate);
    }
}
