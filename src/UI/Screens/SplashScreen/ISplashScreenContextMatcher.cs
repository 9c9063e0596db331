/*
 * Dispatches a splash screen context by its value type. The overloads take handlers for bool, int,
 * float, load command and screen info values, or for the default case. Each overload returns a
 * matcher, so calls can be chained.
 */
using System;

namespace UI.Screens.SplashScreen
{
    public interface ISplashScreenContextMatcher
    {        
        ISplashScreenContextMatcher IsMatch(Action<ISplashScreenContext> onMatchDefault);
        ISplashScreenContextMatcher IsMatch(Action<SplashScreenContext<bool>> onMatchBool);
        ISplashScreenContextMatcher IsMatch(Action<SplashScreenContext<int>> onMatchInt);
        ISplashScreenContextMatcher IsMatch(Action<SplashScreenContext<float>> onMatchFloat);
        ISplashScreenContextMatcher IsMatch(Action<SplashScreenContext<SplashScreen.OnLoadCommand>> onMatchCommand);
        ISplashScreenContextMatcher IsMatch(Action<SplashScreenContext<SplashScreenInfo>> onMatchInfo);
    }
    
}//namespace UI.Screens.SplashScreen
