/*
 * Lazily creates one shared LogManager with an encrypted saver and disposes it on request, after
 * which GetManager builds a fresh one.
 */
namespace Tools.Logger
{
    public class LogManagerProvider
    {
        private static LogManager _logManager;

        public static LogManager GetManager()
        {
            if (_logManager == null)
            {
                _logManager = new LogManager(new EncodedLogSaver());
            }
            return _logManager;
        }

        public static void Dispose()
        {
            if (_logManager == null)
            {
                return;
            }
            _logManager.Dispose();
            _logManager = null;
        }
    }
}
