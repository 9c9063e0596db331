using System;
using System.Collections;

namespace UI.Screens.FightPrepare.Assault
{
    public interface ICutSceneStep : IDisposable
    {
        IEnumerator Execute();
    }
}
