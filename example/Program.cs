// The start: does the engine's part only. It loads the first scene, whose objects StartObjects makes, and runs
// frames until the game quits.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example
{
    public static class Program
    {
        internal static bool Quitting;
        private static bool _quitAsked;
        private static bool _paused;
        private static readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();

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
            // "-click <label>" clicks that GUI button on the first OnGUI pass.
            int click = Array.IndexOf(args, "-click");
            if (click >= 0 && click + 1 < args.Length)
            {
                EngineLoop.Click(args[click + 1]);
            }
            // Console lines reach the engine between frames: "pause", "resume", "click <label>", "press <label>",
            // "release <label>", "tap <name>", "drag <name> <dx> <dy>", "swipe", "back", "type <name> <text>", "notification".
            // Without a console the reader just ends.
            new Thread(ReadLines) { IsBackground = true }.Start();
            // Each frame is the time it took, as the engine's clock tells it.
            var frameClock = System.Diagnostics.Stopwatch.StartNew();
            while (!Quitting)
            {
                if (_quitAsked)
                {
                    _quitAsked = false;
                    Application.Quit();
                }
                string line;
                while (_lines.TryDequeue(out line))
                {
                    // The engine's input logs an exception of the control it hands a touch to, and goes on.
                    try
                    {
                        Apply(line);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                float frameTime = (float)frameClock.Elapsed.TotalSeconds;
                frameClock.Restart();
                EngineLoop.RunFrame(frameTime);
                Thread.Sleep(15);
            }
            // The engine's quit ends the process, with the threads the game still runs.
            Environment.Exit(0);
        }

        private static void ReadLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                _lines.Enqueue(line.Trim());
            }
        }

        // One console line, as the phone's user does it.
        public static void Apply(string line)
        {
            if (line == "pause" || line == "resume")
            {
                _paused = line == "pause";
                EngineLoop.Pause(_paused);
            }
            else if (line.StartsWith("click "))
            {
                string label = line.Substring("click ".Length);
                EngineLoop.Click(label);
                // A tap on the first shown button of that name, as the engine's input hands it to the button (a tap is on
                // one button: a list's first row); else on the first shown toggle of that name, which flips it. A button or
                // toggle that the game has locked (not interactable) takes no tap.
                UnityEngine.UI.Button tapped = Array.Find(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(),
                    button => button.name == label && button.isActiveAndEnabled);
                UnityEngine.UI.Toggle flipped = Array.Find(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Toggle>(),
                    toggle => toggle.name == label && toggle.isActiveAndEnabled);
                if (tapped != null && tapped.IsInteractable())
                {
                    tapped.onClick.Invoke();
                }
                else if (tapped == null && flipped != null && flipped.IsInteractable())
                {
                    flipped.isOn = !flipped.isOn;
                }
            }
            else if (line.StartsWith("press ") || line.StartsWith("release "))
            {
                // A touch held on a control of that name until its release, as the engine's input hands it to the
                // control's event trigger.
                string label = line.Substring(line.IndexOf(' ') + 1);
                bool triggered = false;
                foreach (EventTrigger trigger in UnityEngine.Object.FindObjectsOfType<EventTrigger>())
                {
                    if (trigger.name == label && trigger.isActiveAndEnabled)
                    {
                        triggered = true;
                        var pointer = new PointerEventData(EventSystem.current);
                        if (line.StartsWith("press "))
                        {
                            trigger.OnPointerDown(pointer);
                        }
                        else
                        {
                            trigger.OnPointerUp(pointer);
                        }
                    }
                }
                // A control that takes the touch itself (the movement stick) hears it at its own point, where a drag on
                // it starts.
                GameObject control = triggered ? null : GameObject.Find(label);
                if (control != null)
                {
                    var pointer = new PointerEventData(EventSystem.current) { position = control.transform.position };
                    if (line.StartsWith("press "))
                    {
                        ExecuteEvents.Execute(control, pointer, ExecuteEvents.pointerDownHandler);
                    }
                    else
                    {
                        ExecuteEvents.Execute(control, pointer, ExecuteEvents.pointerUpHandler);
                    }
                }
            }
            else if (line.StartsWith("tap "))
            {
                // A tap on a scene object (no UI button): the engine hands the touch to it and its collider.
                if (!EngineLoop.Tap(line.Substring("tap ".Length)))
                {
                    Console.WriteLine("No object " + line.Substring("tap ".Length));
                }
            }
            else if (line.StartsWith("drag ") && line.Split(' ').Length >= 4)
            {
                // A drag on the named object (a scroll), by dx, dy: the engine hands the touch's begin-drag, drag and
                // end-drag to its handlers.
                string[] words = line.Split(' ');
                string name = string.Join(" ", words, 1, words.Length - 3);
                GameObject target = GameObject.Find(name);
                if (target == null)
                {
                    Console.WriteLine("No object " + name);
                    return;
                }
                var pointer = new PointerEventData(EventSystem.current) { position = target.transform.position,
                    delta = new Vector2(float.Parse(words[words.Length - 2]), float.Parse(words[words.Length - 1])) };
                ExecuteEvents.Execute(target, pointer, ExecuteEvents.beginDragHandler);
                pointer.position += pointer.delta;
                ExecuteEvents.Execute(target, pointer, ExecuteEvents.dragHandler);
                ExecuteEvents.Execute(target, pointer, ExecuteEvents.endDragHandler);
            }
            else if (line == "swipe")
            {
                // A finger's swipe from the screen's left edge two thirds of its width to the right (the debug console's
                // gesture that shows it again).
                EngineLoop.Swipe(new Vector2(1, Screen.height / 2), new Vector2(1 + Screen.width * 2 / 3, Screen.height / 2));
            }
            else if (line == "back")
            {
                // The phone's back button.
                EngineLoop.PressKey(KeyCode.Escape);
            }
            else if (line.StartsWith("type ") && line.IndexOf(' ', "type ".Length) > 0)
            {
                // Typing into the input field of that name (the field's object or its row), ended with the keyboard's done.
                int space = line.IndexOf(' ', "type ".Length);
                string name = line.Substring("type ".Length, space - "type ".Length);
                if (!EngineLoop.Type(name, line.Substring(space + 1)))
                {
                    Console.WriteLine("No input field " + name);
                }
            }
            else if (line == "notification")
            {
                // A tap on the first planned notification: the app comes to the foreground and MRGS reports the tap to
                // the delegate the game set.
                MRGS.MRGSNotificationManager manager = MRGS.MRGSNotificationManager.getInstance();
                List<MRGS.MRGSNotificationManager.MRGSLocalNotification> planned = manager.getLocalNotifications();
                if (planned.Count == 0 || manager.Delegate == null)
                {
                    Console.WriteLine("No planned notification");
                    return;
                }
                if (_paused)
                {
                    Apply("resume");
                }
                manager.Delegate.onClickNotification(planned[0]);
            }
            else if (line.Length > 0)
            {
                Console.WriteLine("Console: pause, resume, click <label>, press <label>, release <label>, tap <name>, "
                    + "drag <name> <dx> <dy>, swipe, back, type <name> <text> or notification");
            }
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
