/*
 * Routes log calls through optional per-instance hooks or a shared global action. The static
 * helpers join arguments into one line and write it to the console or as a Unity warning.
 */
using System;
using System.Text;
using UnityEngine;

public class LogBase
{
    public static Action<object[]> GlobalLogAction = null;
    protected Action<object[]> _logBaseAction = null;
    protected Func<string> _logBasePrefix = null;
    protected Func<bool> _logBaseIgnorePredicate = null;



    /// <summary>
    /// Drops the call when the ignore predicate returns true; otherwise a non-empty prefix goes
    /// first, e.g. ("SEND", url) with prefix "[A]" becomes ("[A]", "SEND", url). The instance
    /// action wins over GlobalLogAction, and with neither set nothing is written.
    /// </summary>
    protected void Log(params object[] args)
    {
        if (_logBaseIgnorePredicate != null && _logBaseIgnorePredicate()) return;


        if (_logBasePrefix != null)
        {
            string s = _logBasePrefix();
            if (!string.IsNullOrEmpty(s))
            {
                // Array.Resize allocates a new array, so the caller's array isn't changed; the
                // loop shifts from the end so no element is overwritten before it is copied.
                Array.Resize<object>(ref args, args.Length + 1);
                for (int i = args.Length - 2; i >= 0; i--) args[i + 1] = args[i];
                args[0] = s;
            }
        }

        if (_logBaseAction != null) _logBaseAction(args);
        else if (GlobalLogAction != null) GlobalLogAction(args);
    }

    /// <summary>
    /// Each argument is followed by a space and null prints as "NULL"; the Action&lt;object[]&gt;
    /// shape lets these helpers serve as GlobalLogAction.
    /// </summary>
    public static void LogConsole(object[] args)
    {
        var builder = new StringBuilder();
        foreach (var arg in args)
        {
            builder.Append(arg != null ? arg.ToString() : "NULL");
            builder.Append(" ");
        }

        Console.WriteLine(builder.ToString());
    }
    public static void LogWarning(object[] args)
    {
        var builder = new StringBuilder();
        foreach (var arg in args)
        {
            builder.Append(arg != null ? arg.ToString() : "NULL");
            builder.Append(" ");
        }
        Debug.LogWarning(builder.ToString());
    }
    public static void LogWarningWithTime(object[] args)
    {
        var builder = new StringBuilder();
        foreach (var arg in args)
        {
            builder.Append(arg != null ? arg.ToString() : "NULL");
            builder.Append(" ");
        }
        Debug.LogWarning("[" + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + "] " + builder.ToString());
    }
}
