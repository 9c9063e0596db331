using System;

using Yarx.Subjects;

namespace UI.ButtonLocker
{
    public interface IUnlockCondtion : IDisposable
    {
        UnityBehavior<bool> IsCompleted { get; }
    }//public interface IUnlockCondtion : IDisposable
}//namespace UI.ButtonLocker
