using System;
using ServerSide;
using UnityEngine;

namespace Tools
{
    public class Device
	{
	    public static Boolean IsIos()
        {
            return false;
        }
	    public static Boolean IsAndroid()
	    {
	        return true;
	    }
	    public static Boolean IsEditor()
	    {
#if UNITY_EDITOR
            return true;
#endif
	        return false;
	    }

	    public static SocialNetsE Platform
	    {
	        get { return IsIos() ? SocialNetsE.App : (IsAndroid() ? SocialNetsE.PlayMarket  : SocialNetsE.Test); }
	    }
	}
}
