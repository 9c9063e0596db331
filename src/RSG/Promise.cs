/*
 * A promise with no result value that settles once, as either resolved or rejected. ActionHandlers
 * registers handlers in pairs: while the promise is pending they go into two lists, and Resolve or
 * Reject runs one list and drops both. Once the promise has settled, new handlers run at once
 * against the stored state. Then, Catch and Finally each return a new promise that their handler
 * settles, and InvokeHandler turns any exception from a handler into a rejection of that new
 * promise, so errors flow down the chain until a Catch handles them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    /// <summary>
    /// Handlers added while pending run when the promise settles; handlers added later run at
    /// once. An exception thrown by a handler rejects the promise that handler returned.
    /// </summary>
    public class Promise : IPromise, IRejectable
    {
        /// <summary>
        /// A resolve callback paired with the promise to reject if it throws.
        /// </summary>
        private struct ResolveHandler
        {
            public Action callback;
            public IRejectable rejectable;
        }

        /// <summary>
        /// Kept so that handlers added after rejection still receive the exception.
        /// </summary>
        private Exception _rejectionException;
        private List<ResolveHandler> _resolveHandlers;
        private List<RejectHandler> _rejectHandlers;

        public Promise()
        {
            CurState = PromiseState.Pending;
        }

        public Promise(Action<Action, Action<Exception>> resolver)
            : this()
        {
            try
            {
                // The resolver gets this promise's own Resolve and Reject; an exception it throws
                // rejects the promise.
                resolver(Resolve, Reject);
            }
            catch (Exception ex)
            {
                Reject(ex);
            }
        }

        public PromiseState CurState { get; private set; }

        public static IPromise Resolved()
        {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        public static IPromise Rejected(Exception ex)
        {
            var promise = new Promise();
            promise.Reject(ex);
            return promise;
        }

        /// <summary>
        /// Resolves when every promise has resolved, rejects with the first rejection.
        /// </summary>
        public static IPromise All(params IPromise[] promises)
        {
            var resultPromise = new Promise();
            // Counts down as inputs resolve, and the result resolves when it reaches zero; with
            // three inputs, the third one to resolve settles the result.
            int remainingCount = promises.Length;
            // With no inputs nothing would ever count down, so the result resolves at once.
            if (remainingCount == 0)
            {
                resultPromise.Resolve();
                return resultPromise;
            }

            foreach (var promise in promises)
            {
                promise
                    .Then(() =>
                    {
                        --remainingCount;
                        // The pending check stops a second settle, which would throw after a
                        // rejection has already settled the result.
                        if (remainingCount <= 0 && resultPromise.CurState == PromiseState.Pending)
                            resultPromise.Resolve();
                    })
                    .Catch(ex =>
                    {
                        // The Catch is attached to the promise that Then returns, so a rejection
                        // of the input passes through it to here.
                        if (resultPromise.CurState == PromiseState.Pending)
                            resultPromise.Reject(ex);
                    });
            }
            return resultPromise;
        }

        /// <summary>
        /// Settles as the first of the promises settles.
        /// </summary>
        public static IPromise Race(IEnumerable<IPromise> promises)
        {
            var promisesArray = promises.ToArray();
            // An empty race could never settle, so it is refused at once.
            if (promisesArray.Length == 0)
                throw new InvalidOperationException("At least 1 input promise must be provided for Race");

            var resultPromise = new Promise();
            foreach (var promise in promisesArray)
            {
                promise
                    .Then(() =>
                    {
                        // Only the first input to settle counts; later ones find the result no
                        // longer pending.
                        if (resultPromise.CurState == PromiseState.Pending)
                            resultPromise.Resolve();
                    })
                    .Catch(ex =>
                    {
                        if (resultPromise.CurState == PromiseState.Pending)
                            resultPromise.Reject(ex);
                    });
            }
            return resultPromise;
        }

        public void Resolve()
        {
            // A promise settles once; a second Resolve or Reject throws.
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Attempt to resolve a promise that is already in state: " + CurState);

            CurState = PromiseState.Resolved;
            var handlers = _resolveHandlers;
            // Handlers are taken out before they run, so handlers added while they run see the
            // settled state and run at once instead of being stored.
            ClearHandlers();
            if (handlers != null)
            {
                foreach (var handler in handlers)
                    InvokeHandler(handler.callback, handler.rejectable);
            }
        }

        public void Reject(Exception ex)
        {
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Attempt to reject a promise that is already in state: " + CurState);

            // The exception is stored before the state changes, so ActionHandlers never finds a
            // rejected state without it.
            _rejectionException = ex;
            CurState = PromiseState.Rejected;
            var handlers = _rejectHandlers;
            ClearHandlers();
            if (handlers != null)
            {
                foreach (var handler in handlers)
                    InvokeHandler(handler.callback, handler.rejectable, ex);
            }
        }

        public IPromise Then(Action onResolved)
        {
            var resultPromise = new Promise();
            ActionHandlers(resultPromise,
                () =>
                {
                    // If onResolved throws, Resolve is skipped and InvokeHandler rejects
                    // resultPromise with that exception.
                    onResolved();
                    resultPromise.Resolve();
                },
                resultPromise.Reject);
            return resultPromise;
        }

        public IPromise Then(Func<IPromise> onResolved)
        {
            var resultPromise = new Promise();
            // The returned promise follows the one onResolved gives back: it resolves when that
            // one resolves and rejects when that one rejects.
            ActionHandlers(resultPromise,
                () => onResolved()
                    .Then(() => resultPromise.Resolve())
                    .Catch(resultPromise.Reject),
                resultPromise.Reject);
            return resultPromise;
        }

        public IPromise<ConvertedT> Then<ConvertedT>(Func<IPromise<ConvertedT>> onResolved)
        {
            var resultPromise = new Promise<ConvertedT>();
            // Works like the overload above, but the inner promise's value is passed on to the
            // typed result.
            ActionHandlers(resultPromise,
                () => onResolved()
                    .Then((ConvertedT value) => resultPromise.Resolve(value))
                    .Catch(resultPromise.Reject),
                resultPromise.Reject);
            return resultPromise;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var resultPromise = new Promise();
            // A resolved source passes straight through; a rejection runs onRejected and then
            // resolves, so the chain continues unless onRejected throws.
            ActionHandlers(resultPromise,
                resultPromise.Resolve,
                ex =>
                {
                    onRejected(ex);
                    resultPromise.Resolve();
                });
            return resultPromise;
        }

        /// <summary>
        /// Runs onComplete whether this promise resolves or rejects; the result resolves after it.
        /// </summary>
        public IPromise Finally(Action onComplete)
        {
            var promise = new Promise();
            // Both outcomes resolve the inner promise, so onComplete runs either way; the original
            // exception is not passed on.
            ActionHandlers(promise, promise.Resolve, ex => promise.Resolve());
            return promise.Then(onComplete);
        }

        private void ActionHandlers(IRejectable resultPromise, Action resolveHandler, Action<Exception> rejectHandler)
        {
            // Already settled: only the matching handler runs, at once, against the stored state.
            if (CurState == PromiseState.Resolved)
            {
                InvokeHandler(resolveHandler, resultPromise);
            }
            else if (CurState == PromiseState.Rejected)
            {
                InvokeHandler(rejectHandler, resultPromise, _rejectionException);
            }
            else
            {
                // The lists are made on first use, so a promise with no handlers allocates none.
                if (_resolveHandlers == null)
                    _resolveHandlers = new List<ResolveHandler>();
                _resolveHandlers.Add(new ResolveHandler { callback = resolveHandler, rejectable = resultPromise });
                if (_rejectHandlers == null)
                    _rejectHandlers = new List<RejectHandler>();
                _rejectHandlers.Add(new RejectHandler { callback = rejectHandler, rejectable = resultPromise });
            }
        }

        private static void InvokeHandler(Action callback, IRejectable rejectable)
        {
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                // A throwing handler settles the dependent promise, not this one.
                rejectable.Reject(ex);
            }
        }

        private static void InvokeHandler(Action<Exception> callback, IRejectable rejectable, Exception value)
        {
            try
            {
                callback(value);
            }
            catch (Exception ex)
            {
                rejectable.Reject(ex);
            }
        }

        private void ClearHandlers()
        {
            _resolveHandlers = null;
            _rejectHandlers = null;
        }
    }
}
