/*
 * Disposable duel task with an id and a completion value, driven by hit, destruction and update
 * calls.
 */
using System;
using Network;
using Yarx.Subjects;

namespace Duel
{
    public interface IDuelTask: IDisposable
    {
        int Id { get; }
        UnityBehavior<bool> IsCompleted { get; }
        void OnHit(HpData hpData);
        void OnDestructableDestroy(Destructable destructble);
        void Update();
    }
}
