/*
 * Runs a function on a thread-pool thread as soon as the object is constructed, and lets callers
 * block until the result is ready. Value creates a wait event only if the work is still running.
 * The worker stores the result or the exception, sets the completion flag, and signals any event
 * it finds.
 */
using System;
using System.Threading;

public class Future : IDisposable
{
    private readonly Func<object> _func;
    private Exception _except;
    private ManualResetEvent _mre;
    private object _value;
    private volatile bool _isDone;

    public Future(Func<object> func)
    {
        _func = func;
        ThreadPool.QueueUserWorkItem(Worker);
    }

    public bool IsDone => _isDone;

    public object Value
    {
        get
        {
            if (!IsDone)
            {
                _mre = new ManualResetEvent(false);
                // The barrier makes the new _mre visible before _isDone is read again. Together
                // with the worker's barrier, this means the worker either sees the event and
                // signals it, or this reader sees completion and skips the wait.
                Thread.MemoryBarrier();
                if (_isDone)
                {
                    _mre.Close();
                    _mre = null;
                }
                else
                {
                    _mre.WaitOne();
                }
            }

            if (_except != null) throw _except;
            return _value;
        }
    }

    public void Dispose()
    {
        if (_mre != null)
        {
            _mre.Close();
            _mre = null;
        }
    }

    private void Worker(object state)
    {
        try
        {
            _value = _func();
        }
        catch (Exception e)
        {
            _except = e;
        }
        finally
        {
            _isDone = true;
            Thread.MemoryBarrier();
            ManualResetEvent mre = _mre;
            if (mre != null)
            {
                // The reader may close the event once it sees _isDone; it no longer waits then.
                try { mre.Set(); } catch (ObjectDisposedException) { }
            }
        }
    }
}
