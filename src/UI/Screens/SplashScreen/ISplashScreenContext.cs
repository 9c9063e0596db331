/*
 * A splash screen context hands itself to a matcher, and the generic form carries a typed value.
 */
namespace UI.Screens.SplashScreen
{
    public interface ISplashScreenContext
    {        
        void OnMatch(SplashScreenContextMatcher contextMatcher);
    }

    public interface ISplashScreenContext<out T> : ISplashScreenContext
    {
        T Value { get; }
    }    

}//namespace UI.Screens.SplashScreen
