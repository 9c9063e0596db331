// The start: does the engine's part only. It loads the first scene, whose objects StartObjects makes, and runs
// frames until the game quits.
using System;
using System.Threading;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        internal static bool Quitting;
        private static bool _quitAsked;

        public static void Main(string[] args)
        {
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; _quitAsked = true; };

            var quitWatcher = new GameObject("QuitWatcher", typeof(QuitWatcher));
            UnityEngine.Object.DontDestroyOnLoad(quitWatcher);
            // "-scene <class>" starts a tool scene (Balance.BalanceAutotestTool, Tools.NetworkTest.TestClientController,
            // Tools.GlobeHexEditor.GlobeEditor): its one object instead of the first scene.
            int scene = Array.IndexOf(args, "-scene");
            if (scene >= 0 && scene + 1 < args.Length)
            {
                ToolScenes.Start(typeof(AuthServerBehaviour).Assembly.GetType(args[scene + 1], true));
            }
            else
            {
                StartObjects.LoadFirstScene();
            }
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
            // The engine's quit ends the process, with the threads the game still runs.
            Environment.Exit(0);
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
