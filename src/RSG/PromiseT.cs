/*
 * Holds a value that arrives later, or an exception, and passes it to handlers and to chained
 * promises. A promise starts Pending and settles only once, through Resolve or Reject. Each Then
 * or Catch creates a new result promise and registers a pair of handlers through ActionHandlers,
 * which runs them at once if this promise has already settled or queues them otherwise. Settling
 * hands the stored value or exception to the queued handlers in registration order and then drops
 * both lists, so each handler runs at most once. An exception thrown by a handler rejects that
 * handler's result promise instead of escaping.
 */
using System;
using System.Collections.Generic;

namespace RSG
{
    /// <summary>
    /// The value-carrying form of Promise; it settles and runs its handlers the same way.
    /// </summary>
    public class Promise<PromisedT> : IPromise<PromisedT>, IRejectable
    {
        /// <summary>
        /// Pairs a callback with the promise that is rejected if the callback throws.
        /// </summary>
        private struct ResolveHandler
        {
            public Action<PromisedT> callback;
            public IRejectable rejectable;
        }

        private Exception _rejectionException;
        /// <summary>
        /// Read by handlers registered after settling, and meaningful only once CurState is
        /// Resolved.
        /// </summary>
        private PromisedT _resolveValue;
        /// <summary>
        /// Null until the first registration on a pending promise, and set back to null on
        /// settlement, so later registrations go straight to the stored result.
        /// </summary>
        private List<ResolveHandler> _resolveHandlers;
        private List<RejectHandler> _rejectHandlers;

        public Promise()
        {
            CurState = PromiseState.Pending;
        }

        /// <summary>
        /// Runs the resolver at once and synchronously, and an exception thrown by it rejects the
        /// promise. If the resolver has already settled the promise and then throws, the Reject
        /// call throws InvalidOperationException out of the constructor.
        /// </summary>
        public Promise(Action<Action<PromisedT>, Action<Exception>> resolver)
            : this()
        {
            try
            {
                resolver(Resolve, Reject);
            }
            catch (Exception ex)
            {
                Reject(ex);
            }
        }

        public PromiseState CurState { get; private set; }

        public void Resolve(PromisedT value)
        {
            // Settling twice throws, so a resolver must call Resolve or Reject only once.
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Attempt to resolve a promise that is already in state: " + CurState);

            _resolveValue = value;
            CurState = PromiseState.Resolved;
            // State and value are set and the list is detached before any handler runs. A handler
            // that registers further handlers on this promise therefore has them run at once, and
            // never adds to the list being walked.
            var handlers = _resolveHandlers;
            ClearHandlers();
            if (handlers != null)
            {
                foreach (var handler in handlers)
                    InvokeHandler(handler.callback, handler.rejectable, value);
            }
        }

        public void Reject(Exception ex)
        {
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Attempt to reject a promise that is already in state: " + CurState);

            _rejectionException = ex;
            CurState = PromiseState.Rejected;
            // Reject handlers receive the exception, and the resolve list is dropped with them, so
            // those callbacks never run.
            var handlers = _rejectHandlers;
            ClearHandlers();
            if (handlers != null)
            {
                foreach (var handler in handlers)
                    InvokeHandler(handler.callback, handler.rejectable, ex);
            }
        }

        /// <summary>
        /// After onResolved runs, the result settles with the same value; if onResolved throws,
        /// InvokeHandler rejects the result instead. A rejection of this promise passes straight
        /// through to the result.
        /// </summary>
        public IPromise<PromisedT> Then(Action<PromisedT> onResolved)
        {
            var resultPromise = new Promise<PromisedT>();
            ActionHandlers(resultPromise,
                value =>
                {
                    onResolved(value);
                    resultPromise.Resolve(value);
                },
                resultPromise.Reject);
            return resultPromise;
        }

        /// <summary>
        /// The result settles only when the promise returned by onResolved settles, and it resolves
        /// or rejects the same way. A null return from onResolved throws inside the handler and so
        /// rejects the result.
        /// </summary>
        public IPromise Then(Func<PromisedT, IPromise> onResolved)
        {
            var resultPromise = new Promise();
            ActionHandlers(resultPromise,
                value => onResolved(value)
                    .Then(() => resultPromise.Resolve())
                    .Catch(resultPromise.Reject),
                resultPromise.Reject);
            return resultPromise;
        }

        /// <summary>
        /// Same chaining as the overload above, but the converted value is carried through to the
        /// result promise.
        /// </summary>
        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved)
        {
            var resultPromise = new Promise<ConvertedT>();
            ActionHandlers(resultPromise,
                value => onResolved(value)
                    .Then((ConvertedT converted) => resultPromise.Resolve(converted))
                    .Catch(resultPromise.Reject),
                resultPromise.Reject);
            return resultPromise;
        }

        /// <summary>
        /// The result always resolves, without a value: directly when this promise resolves, or
        /// after onRejected when it rejects. Only an exception from onRejected rejects it.
        /// </summary>
        public IPromise Catch(Action<Exception> onRejected)
        {
            var resultPromise = new Promise();
            ActionHandlers(resultPromise,
                value => resultPromise.Resolve(),
                ex =>
                {
                    onRejected(ex);
                    resultPromise.Resolve();
                });
            return resultPromise;
        }

        /// <summary>
        /// The caller must pass the promise that the handlers settle, since a throw from either
        /// handler rejects it. On a pending promise both lists get an entry, and exactly one side
        /// runs later.
        /// </summary>
        private void ActionHandlers(IRejectable resultPromise, Action<PromisedT> resolveHandler, Action<Exception> rejectHandler)
        {
            if (CurState == PromiseState.Resolved)
            {
                InvokeHandler(resolveHandler, resultPromise, _resolveValue);
            }
            else if (CurState == PromiseState.Rejected)
            {
                InvokeHandler(rejectHandler, resultPromise, _rejectionException);
            }
            else
            {
                if (_resolveHandlers == null)
                    _resolveHandlers = new List<ResolveHandler>();
                _resolveHandlers.Add(new ResolveHandler { callback = resolveHandler, rejectable = resultPromise });
                if (_rejectHandlers == null)
                    _rejectHandlers = new List<RejectHandler>();
                _rejectHandlers.Add(new RejectHandler { callback = rejectHandler, rejectable = resultPromise });
            }
        }

        /// <summary>
        /// Catches every exception the callback throws and turns it into a rejection of rejectable.
        /// A failing callback therefore leaves the loop in Resolve or Reject running, as long as
        /// rejectable is still pending.
        /// </summary>
        private static void InvokeHandler<T>(Action<T> callback, IRejectable rejectable, T value)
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

        /// <summary>
        /// Both lists are cleared together, so after settling no handler of either kind can run
        /// from the queue.
        /// </summary>
        private void ClearHandlers()
        {
            _resolveHandlers = null;
            _rejectHandlers = null;
        }
    }
}
