/*
 * A disposable controller for a screen's game object, set up with a camera.
 */
using System;
using UnityEngine;


namespace UI
{
    public interface IScreenModelController : IDisposable
    {
        GameObject GameObject { get; }
        ScreenType ScreenType { get; }
        void Initialize(Camera camera);
    }
}
