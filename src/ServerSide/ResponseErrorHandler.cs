/*
 * Checks a server response for an error code under a key chosen by the caller, and turns two known
 * codes into main-stream commands for the connection screens. The key names for the error, the
 * maintenance expiry time and the current server time are fixed at construction, so one handler
 * can serve responses of different shapes.
 */
namespace ServerSide
{
    using Assets.Scripts.Common;

    using System.Collections.Generic;

    public class ResponseErrorHandler
    {
        private string _errorKey;

        private string _techWorkExpireKey;

        private string _currentTimeKey;
        public ResponseErrorHandler(string errorKey, string techWorkExpireKey, string currentTimeKey)
        {
            _currentTimeKey = currentTimeKey;
            _techWorkExpireKey = techWorkExpireKey;
            _errorKey = errorKey;
        }

        /// <summary>
        /// Returns true only when a handled error was found. An unknown code or a missing error key
        /// returns false, so the caller carries on processing.
        /// </summary>
        public bool ProcessErrors(Dictionary<string, object> json)
        {
            if (json.ContainsKey(_errorKey))
            {
                switch (JsonUtils.JsonTryGet<string>(_errorKey, json))
                {
                    case "ERROR_SERVER_TECH_WORKS":
                        {
                            // Both timestamps default to 0 when absent. They are sent with the
                            // language, current time first and expiry second.
                            var expireTimestamp = JsonUtils.JsonGetInt(_techWorkExpireKey, json, 0);
                            var currentTimestamp = JsonUtils.JsonGetInt(_currentTimeKey, json, 0);
                            var lang = JsonUtils.JsonGetString("lang", json);
                            CommandsStreams.Main.OnNext("ConnectionScreensController.TechWorkStarted", currentTimestamp, expireTimestamp, lang);
                            return true;
                        }

                    case "ERROR_BAD_CLIENT_VERSION":
                        {
                            CommandsStreams.Main.OnNext("ConnectionScreensController.NeedUpdate");
                            return true;
                        }
                }
            }

            return false;
        }
    }
}
