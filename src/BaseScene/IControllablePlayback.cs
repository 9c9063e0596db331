/*
 * Disposable playback contract whose inner disposable can only be set, never read.
 */
using System;

namespace BaseScene
{
    public interface IControllablePlayback : IDisposable
    {
        IDisposable InnerDisposable { set; }
    }
}
