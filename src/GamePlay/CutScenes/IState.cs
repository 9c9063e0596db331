/*
 * Declares a disposable state with Init and a per-step Update that takes deltaTime.
 */
using System;

namespace GamePlay.CutScenes
{
    public interface IState : IDisposable
    {
        void Init();

        void Update(float deltaTime);
    }
}
