/*
 * Hands a subscription to a trigger component on the owner's GameObject and returns that same
 * subscription, so calls can chain. The Component-first forms only swap the argument order.
 * SubscribeWhileAlive subscribes to a CommandSubject and ties the result to the owner in one step.
 */
using System;
using UnityEngine;
using Yarx.Extentions.Triggers;
using Yarx.Subjects;

namespace Yarx.Extentions
{
    /// <summary>
    /// Ties subscriptions to a component: WhileAlive ends them when its GameObject is destroyed,
    /// WhileEnabled when it is disabled.
    /// </summary>
    public static class WhileAliveExt
    {
        public static IDisposable WhileAlive(this IDisposable disposable, Component owner)
        {
            GetTrigger<ObservableDestroyTrigger>(owner).Add(disposable);
            return disposable;
        }

        public static IDisposable WhileAlive(this Component owner, IDisposable disposable)
        {
            return WhileAlive(disposable, owner);
        }

        public static IDisposable WhileEnabled(this IDisposable disposable, Component owner)
        {
            GetTrigger<ObservableDisableTrigger>(owner).Add(disposable);
            return disposable;
        }

        public static IDisposable WhileEnabled(this Component owner, IDisposable disposable)
        {
            return WhileEnabled(disposable, owner);
        }

        public static IDisposable SubscribeWhileAlive<T>(this CommandSubject subject, Component owner, string key, Callback<T> handler)
        {
            return subject.Subscribe(key, handler).WhileAlive(owner);
        }

        public static IDisposable SubscribeWhileAlive<T1, T2, T3>(this CommandSubject subject, Component owner, string key,
            Callback<T1, T2, T3> handler)
        {
            return subject.Subscribe(key, handler).WhileAlive(owner);
        }

        private static T GetTrigger<T>(Component owner) where T : Component
        {
            // GetComponent searches the owner's whole GameObject, so all subscriptions tied to any
            // component of that object share one trigger. The explicit != uses Unity's overloaded
            // equality, which also treats a destroyed trigger as missing; ?? would not.
            var trigger = owner.GetComponent<T>();
            return trigger != null ? trigger : owner.gameObject.AddComponent<T>();
        }
    }
}
