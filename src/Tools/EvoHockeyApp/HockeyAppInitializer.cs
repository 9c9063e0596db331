/*
 * Defers HockeyApp setup until user info is available. In Awake it publishes a callback on the
 * main command stream. When that callback receives a UserInfo, it adds an EvoHockeyAppAndroid
 * component to the same game object, copies the inspector settings into it, and removes itself.
 */
using System;
using HockeyApp;
using ServerSide;
using UnityEngine;

namespace Tools.EvoHockeyApp
{
    public class HockeyAppInitializer : MonoBehaviour
    {
        [Header("Server url")]
        public string ServerURL;

        [Header("Authentication")]
        public AuthenticatorType AuthenticatorType;

        [Header("Crashes & Exceptions")]
        public bool AutoUploadCrashes = true;
        public bool ExceptionLogging = true;

        [Header("Metrics")]
        public bool UserMetrics = true;

        [Header("Version Updates")]
        public bool UpdateAlert = true;

        private void Awake()
        {
            // The settings are copied inside the callback, not in Awake, so the values they hold
            // when the callback runs are the ones used.
            CommandsStreams.Main.OnNext<Action<UserInfo>>("AuthServerBehaviour.getUserInfo", userInfo =>
            {
                Debug.LogFormat("<color=yellow>[hockey] HockeyApp Initialized uid={0}</color>", userInfo.UserId);

                var hockeyApp = gameObject.AddComponent<EvoHockeyAppAndroid>();
                hockeyApp.authenticatorType = AuthenticatorType;
                hockeyApp.autoUploadCrashes = AutoUploadCrashes;
                hockeyApp.exceptionLogging = ExceptionLogging;
                hockeyApp.userMetrics = UserMetrics;
                hockeyApp.updateAlert = UpdateAlert;
                hockeyApp.serverURL = ServerURL;

                // Only this initializer is destroyed; the added HockeyApp component stays on the
                // game object.
                Destroy(this);
            });
        }
    }
}
