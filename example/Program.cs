// The start: does the engine's part only. It loads the first scene, creates each scene's start objects with the
// game's own classes when that scene loads, and runs frames until the game quits.
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        // "-scene <class>" starts that tool's scene instead of "Loading".
        private static readonly Type[] ToolScenes =
        {
            typeof(Balance.BalanceAutotestTool),
            typeof(Tools.NetworkTest.TestClientController),
            typeof(Tools.GlobeHexEditor.GlobeEditor)
        };

        internal static bool Quitting;
        private static bool _quitAsked;

        public static void Main(string[] args)
        {
            // The code reads its own arguments (-autorun, -host, ...) through Environment.GetCommandLineArgs.
            int index = Array.IndexOf(args, "-scene");
            string sceneName = index >= 0 && index + 1 < args.Length ? args[index + 1] : Network.Server.LOADING_SCENE;
            Type tool = ToolScenes.FirstOrDefault(t => t.FullName == sceneName || t.Name == sceneName);

            SceneManager.sceneLoaded += (scene, mode) => CreateStartObjects(scene.name, tool);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; _quitAsked = true; };

            var quitWatcher = new GameObject("QuitWatcher", typeof(QuitWatcher));
            UnityEngine.Object.DontDestroyOnLoad(quitWatcher);
            SceneManager.LoadScene(tool != null ? tool.Name : sceneName);

            while (!Quitting)
            {
                if (_quitAsked)
                {
                    _quitAsked = false;
                    Application.Quit();
                }
                EngineLoop.RunFrame();
                Thread.Sleep(15);
            }
        }

        // The objects each scene starts with, as their callers imply; serialized fields keep their defaults.
        private static void CreateStartObjects(string sceneName, Type tool)
        {
            Debug.Log("Scene loaded: " + sceneName);
            if (tool != null && sceneName == tool.Name)
            {
                new GameObject(tool.Name, tool);
                return;
            }
            switch (sceneName)
            {
                case Network.Server.LOADING_SCENE:
                    // Kept across scene loads by ConsoleWrapper; a game restart destroys these and loads "Loading" again.
                    var wrapper = new GameObject("ConsoleWrapper", typeof(ServerSide.ConsoleWrapper));
                    Child(wrapper, "Console", typeof(UI.ConsoleManager));
                    Child(wrapper, "AuthServer", typeof(AuthServerBehaviour));
                    Child(wrapper, "QualitySettings", typeof(UI.QualitySettingsController));
                    Child(wrapper, "AndroidBack", typeof(UI.AndroidBackController));
                    Child(wrapper, "RestartGame", typeof(ServerSide.RestartGameController));
                    Child(wrapper, "VideoAd", typeof(ServerSide.VideoAdController));
                    // The network manager keeps itself across scene loads.
                    new GameObject("Server", typeof(Network.Server), typeof(Connector));
                    new GameObject("LocalNotifications", typeof(LocalNotifications.LocalNotificationsController));
                    new GameObject("ApplicationCollapseListener", typeof(UI.ApplicationCollapseListener));
                    new GameObject("UI", typeof(UIManager), typeof(UI.LaunchController));
                    break;
                case Network.Server.BASE_LOGIC_SCENE:
                    new GameObject("UI", typeof(UIManager));
                    new GameObject("SoundManager", typeof(SoundManager));
                    new GameObject("BaseController", typeof(GamePlay.BaseController));
                    break;
                case Network.Server.GAMEPLAY_SCENE:
                    new GameObject("UI", typeof(UIManager));
                    new GameObject("BattleManager", typeof(BattleManager));
                    break;
            }
        }

        private static void Child(GameObject parent, string name, Type component)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            child.AddComponent(component);
        }
    }

    // Hears Application.Quit, which raises OnApplicationQuit on every script.
    internal class QuitWatcher : MonoBehaviour
    {
        private void OnApplicationQuit()
        {
            Debug.Log("Application quit");
            Program.Quitting = true;
        }
    }
}
