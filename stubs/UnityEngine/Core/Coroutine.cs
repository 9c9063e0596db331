// Stand-in for the engine's UnityEngine.Coroutine: a running IEnumerator of a MonoBehaviour and what it waits for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            None,
            Frame,
            Seconds,
            EndOfFrame,
            FixedUpdate,
            Coroutine,
            Operation,
            Custom
        }

        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done;
        internal WaitKind _wait;
        private int _resumeFrame;
        private float _resumeTime;
        private Coroutine _waitingFor;
        private AsyncOperation _operation;
        private CustomYieldInstruction _custom;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _root = routine;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            _done = true;
            _stack.Clear();
        }

        // Whether what it waits for is over at this point of the frame.
        internal bool Ready(WaitKind phase)
        {
            if (_done)
            {
                return false;
            }
            switch (_wait)
            {
                case WaitKind.Frame:
                    return phase == WaitKind.Frame && Time.frameCount >= _resumeFrame;
                case WaitKind.Seconds:
                    return phase == WaitKind.Frame && Time.frameCount >= _resumeFrame && Time.time >= _resumeTime;
                case WaitKind.EndOfFrame:
                    return phase == WaitKind.EndOfFrame;
                case WaitKind.FixedUpdate:
                    return phase == WaitKind.FixedUpdate;
                case WaitKind.Coroutine:
                    return phase == WaitKind.Frame && _waitingFor._done;
                case WaitKind.Operation:
                    return phase == WaitKind.Frame && _operation.isDone;
                case WaitKind.Custom:
                    return phase == WaitKind.Frame && !_custom.keepWaiting;
                default:
                    return false;
            }
        }

        // Runs the routine until its next yield (nested routines first) and notes what that yield waits for.
        internal void Step()
        {
            while (!_done)
            {
                if (_stack.Count == 0 || _owner == null)
                {
                    Stop();
                    return;
                }
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, _owner);
                    Stop();
                    return;
                }
                if (_done)
                {
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                object current = top.Current;
                // A custom instruction suspends the routine, which the frame's pass after Update resumes once it is over.
                _custom = current as CustomYieldInstruction;
                if (_custom != null)
                {
                    _wait = WaitKind.Custom;
                    return;
                }
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    _stack.Push(nested);
                    continue;
                }
                Wait(current);
                return;
            }
        }

        private void WaitFrame()
        {
            _wait = WaitKind.Frame;
            _resumeFrame = Time.frameCount + 1;
        }

        private void Wait(object instruction)
        {
            WaitForSeconds seconds = instruction as WaitForSeconds;
            Coroutine coroutine = instruction as Coroutine;
            AsyncOperation operation = instruction as AsyncOperation;
            if (seconds != null)
            {
                _wait = WaitKind.Seconds;
                _resumeFrame = Time.frameCount + 1;
                _resumeTime = Time.time + seconds.m_Seconds;
            }
            else if (instruction is WaitForEndOfFrame)
            {
                _wait = WaitKind.EndOfFrame;
            }
            else if (instruction is WaitForFixedUpdate)
            {
                _wait = WaitKind.FixedUpdate;
            }
            else if (coroutine != null && !coroutine._done)
            {
                _wait = WaitKind.Coroutine;
                _waitingFor = coroutine;
            }
            else if (operation != null && !operation.isDone)
            {
                _wait = WaitKind.Operation;
                _operation = operation;
            }
            else
            {
                WaitFrame();
            }
        }
    }
}
