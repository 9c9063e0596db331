/*
 * Argument kinds for a persistent listener: void, bool, int, float, string, object.
 */
using System;

namespace LunarConsolePluginInternal
{
	public enum LunarPersistentListenerMode
	{
		Void,
		Bool,
		Int,
		Float,
		String,
		Object
	}

}
