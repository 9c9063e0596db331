/*
 * Wraps one tween coroutine. Start runs Routine on the runner; Routine waits for the core
 * enumerator, waits one more frame before calling OnComplete if it is set, then clears IsRunning.
 * Stop halts the coroutine and drops its references. Dispose stops the tween and then calls
 * OnTerminate, which normal completion does not trigger. AddTo ties the tween to a component's
 * TweenDestroyer, so destroying that object disposes it while it is still running.
 */
using System;
using System.Collections;

using UnityEngine;

namespace Common.Tweening
{
    public class Tween : ITween, IDisposable
    {
        private SimpleTweenRunner _tweenRunner;
        private IEnumerator _tweenCore;

        private Coroutine _coroutine;
        private TweenDestroyer _destroyer;

        private Action _onComplete;
        private Action _onTerminate;

        public Tween(SimpleTweenRunner tweenRunner, IEnumerator tweenCore)
        {
            _tweenRunner = tweenRunner;
            _tweenCore = tweenCore;
        }

        public bool IsRunning { get; private set; }

        public ITween Start()
        {
            IsRunning = true;
            _coroutine = _tweenRunner.StartCoroutine(Routine());

            return this;
        }

        public void AddTo(Component component)
        {
            // One TweenDestroyer per GameObject is reused for every tween attached to it.
            _destroyer = component.GetComponent<TweenDestroyer>();

            if (_destroyer == null)
            {
                _destroyer = component.gameObject.AddComponent<TweenDestroyer>();
            }
            
            _destroyer.Add(this);
        }

        public void Stop()
        {
            if (_tweenRunner != null)
            {
                _tweenRunner.StopCoroutine(_coroutine);
                // Clearing the runner makes later Stop calls skip StopCoroutine; Start also needs
                // the runner, so the tween cannot be started again after Stop.
                _tweenRunner = null;
            }

            _coroutine = null;
            _tweenCore = null;

            IsRunning = false;
        }

        public ITween OnComplete(Action onComplete)
        {
            _onComplete = onComplete;
            return this;
        }

        public ITween OnTerminate(Action onTerminate)
        {
            _onTerminate = onTerminate;
            return this;
        }

        public void Dispose()
        {
            Stop();

            if (_onTerminate != null)
            {
                _onTerminate();
            }
        }

        private IEnumerator Routine()
        {
            // Yielding the enumerator runs the tween core as a nested coroutine until it finishes.
            yield return _tweenCore;

            if (_onComplete != null)
            {
                yield return null;
                _onComplete();
            }

            IsRunning = false;
        }
    }
}
