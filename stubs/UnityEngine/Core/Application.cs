// Stand-in for the engine's UnityEngine.Application: plain values, log callbacks, the URLs it opens logged and paths in the program's own folder.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static LogCallback s_legacyLogCallback;
        private static bool s_packed;

        public static event LogCallback logMessageReceived;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static string persistentDataPath
        {
            get { return Folder("persistent"); }
        }

        // The app package, as on Android: an archive whose assets are the app's streaming assets (StreamingAssets/ beside the
        // program: the asset-bundle manifest and the built-in list), packed once a run as the app installed.
        public static string dataPath
        {
            get
            {
                string path = Path.Combine(Path.GetDirectoryName(persistentDataPath), "base.apk");
                if (!s_packed)
                {
                    s_packed = true;
                    string assets = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
                    string packing = path + "." + Environment.ProcessId;
                    File.Delete(packing);
                    using (var archive = System.IO.Compression.ZipFile.Open(packing, System.IO.Compression.ZipArchiveMode.Create))
                    {
                        foreach (string file in Directory.GetFiles(assets))
                        {
                            System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, file, "assets/" + Path.GetFileName(file));
                        }
                    }
                    File.Move(packing, path, true);
                }
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get { return "jar:file://" + dataPath + "!/assets"; }
        }

        // The app's data on the device: its own, beside the program, as each app's is on a phone.
        private static string Folder(string name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Game", name);
            Directory.CreateDirectory(path);
            return path;
        }

        // No browser or store opens: the URL is logged.
        public static void OpenURL(string url)
        {
            Console.WriteLine("Application.OpenURL " + url);
        }

        // The process goes on: the scripts hear OnApplicationQuit and the preferences are saved, like the engine's quit.
        public static void Quit()
        {
            foreach (Object found in EngineLoop.FindObjects(typeof(MonoBehaviour)))
            {
                Messages.Call(found, "OnApplicationQuit");
            }
            PlayerPrefs.Save();
        }

        [Obsolete("Application.RegisterLogCallback is deprecated. Use Application.logMessageReceived instead.")]
        public static void RegisterLogCallback(LogCallback handler)
        {
            s_legacyLogCallback = handler;
        }

        // A new run of the engine: no script's log callback is left.
        internal static void ResetLogCallbacks()
        {
            logMessageReceived = null;
            s_legacyLogCallback = null;
        }

        // As the engine does, an exception in a log callback is written out and does not reach the code that logged.
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                if (logMessageReceived != null)
                {
                    logMessageReceived(condition, stackTrace, type);
                }
                if (s_legacyLogCallback != null)
                {
                    s_legacyLogCallback(condition, stackTrace, type);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in a log callback: " + e);
            }
        }
    }
}
