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
	    public static Boolean IsStandalone()
	    {
#if UNITY_STANDALONE
            return true;
#endif
	        return false;
	    }
	    public static Boolean IsEditorOrStandalone()
	    {
	        return IsEditor() || IsStandalone();
	    }

	    public static SocialNetsE Platform
	    {
	        get { return IsIos() ? SocialNetsE.GameCenter : (IsAndroid() ? SocialNetsE.GooglePlay  : SocialNetsE.Unknown); }
	    }
	}
}
