/*
 * Declares callback delegates taking zero to four arguments, and the Unity-style reactive
 * interfaces. Observables subscribe an Action and return an IDisposable. Subjects add OnNext to
 * push values and are disposable. A read-only behavior also exposes its current value.
 */
using System;

namespace Yarx.Subjects
{
    public delegate void Callback();

    public delegate void Callback<T>(T arg1);

    public delegate void Callback<T, U>(T arg1, U arg2);

    public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);

    public delegate void Callback<T, U, V, Z>(T arg1, U arg2, V arg3, Z arg4);
    
    public interface IUnityObservable<T>
    {
        IDisposable Subscribe(Action<T> observer);
    }

    public interface IUnityObservable<T1, T2>
    {
        IDisposable Subscribe(Action<T1, T2> observer);
    }

    public interface IUnitySubject<T> : IUnityObservable<T>, IDisposable
    {
        void OnNext(T value);
    }

    public interface IUnitySubject<T1, T2> : IUnityObservable<T1, T2>, IDisposable
    {
        void OnNext(T1 value1, T2 value2);
    }

    public interface IUnityReadonlyBehavior<T> : IUnityObservable<T>
    {
        T CurrentValue { get; }
    }
}
