/*
 * A disposable presenter that is told when its page is entered and when it is left.
 */
using System;


namespace UI.Screens.AnotherPlayerProfile
{
    public interface IPagePresenter : IDisposable
    {
        void EnterPage();
        void ExitPage();
    }
}
