/*
 * Immutable outcome of a logger operation: a success flag plus a message, file path or error text.
 */
namespace Tools.Logger
{
    public class LoggerActionResult
    {
        public readonly bool State;
        public readonly string Message;

        public LoggerActionResult(bool state, string message)
        {
            State = state;
            Message = message;
        }
    }
}
