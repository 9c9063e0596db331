/*
 * Android HockeyApp reporter whose upload form also carries the current user's ID, added through
 * HockeyAppTools.
 */
using HockeyApp;
using UnityEngine;

namespace Tools.EvoHockeyApp
{
    public class EvoHockeyAppAndroid : HockeyAppAndroid
    {
        protected override WWWForm CreateForm(string log)
        {
            return HockeyAppTools.AddUserIdToForm(base.CreateForm(log));
        }
    }
}
