/*
 * Declares native message callback shapes: one takes key-value data, one a string.
 */
using System.Collections.Generic;

namespace LunarConsolePlugin
{
	delegate void LunarConsoleNativeMessageHandler( IDictionary<string, string> data );
	delegate void LunarConsoleNativeMessageCallback( string message );
}
