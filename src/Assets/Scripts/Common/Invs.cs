using System;
using System.Linq;

namespace Assets.Scripts.Common {
    /// <summary>
    /// Invariant checks: a false condition throws, with the message and the values that explain it.
    /// </summary>
    public static class Invs
    {
        public static void Inv(bool condition, string message, params object[] args)
        {
            if (condition)
                return;

            var details = args == null || args.Length == 0
                ? string.Empty
                : " " + string.Join(" ", args.Select(arg => arg == null ? "null" : arg.ToString()).ToArray());
            throw new Exception("Invariant failed: " + message + details);
        }
    }
}
