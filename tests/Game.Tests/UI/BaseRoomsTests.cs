using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using BaseScene;
using ServerData;
using ServerSide;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using BaseSceneType = UI.BottomConroller.BaseSceneType;

namespace Game.Tests.UI
{
    public class BaseRoomsTests
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, Private).SetValue(target, value);
        }

        // The storage of the server-side tests (every table in one file).
        static string StorageFile([CallerFilePath] string here = "")
        {
            return Path.Combine(Path.GetDirectoryName(here), "..", "ServerSide", "Data", "storage.json");
        }

        // A room's objects, shown by a SceneEnabler of its type, as the Base scene holds them.
        static GameObject Room(BaseSceneType type)
        {
            var room = new GameObject(type + " room");
            var enabler = new GameObject(type + " enabler");
            enabler.SetActive(false);
            var component = enabler.AddComponent<SceneEnabler>();
            Set(component, "Type", type);
            Set(component, "_objects", new List<GameObject> { room });
            enabler.SetActive(true);
            return room;
        }

        // The Base scene's bottom panel with a button per room, the rooms and the background music; a room button
        // shows its room, hides the other one and plays the room's track.
        [Fact]
        public void RoomButtonShowsItsRoomAndPlaysItsMusic()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var storage = new Storage();
            var content = File.ReadAllText(StorageFile());
            foreach (var table in ((Dictionary<string, object>) MiniJSON.Json.Deserialize(content)).Keys)
            {
                storage.AddFileText(table, content);
            }
            var authServer = new AuthServer();
            CommandsStreams.Main.Subscribe<Action<Storage, AuthServer>>(AuthServerBehaviour.EVENT_GET_STORAGE_AND_SERVER, answer => answer(storage, authServer));
            authServer.OnStorageLoaded(storage);

            var center = Room(BaseSceneType.Center);
            var lab = Room(BaseSceneType.Lab);
            var labMusic = AudioClip.Create("Lab", 1, 1, 44100, false);
            var music = new GameObject("Music");
            music.SetActive(false);
            var source = music.AddComponent<AudioSource>();
            var backgroundMusic = music.AddComponent<BaseBackgroundMusic>();
            Set(backgroundMusic, "_source", source);
            Set(backgroundMusic, "_backgroundMusics", new[]
            {
                new BaseBackgroundMusic.BackgroundMusic { Scene = BaseSceneType.Center, Clip = AudioClip.Create("Center", 1, 1, 44100, false) },
                new BaseBackgroundMusic.BackgroundMusic { Scene = BaseSceneType.Lab, Clip = labMusic }
            });
            music.SetActive(true);
            var panel = new GameObject("BottomPanel");
            panel.SetActive(false);
            var centerButton = new GameObject("Center", typeof(Button)).GetComponent<Button>();
            var labButton = new GameObject("Lab", typeof(Button)).GetComponent<Button>();
            Set(panel.AddComponent<BottomConroller>(), "_scenes", new List<BottomConroller.BaseScene>
            {
                new BottomConroller.BaseScene { SceneType = BaseSceneType.Center, Button = centerButton },
                new BottomConroller.BaseScene { SceneType = BaseSceneType.Lab, Button = labButton }
            });
            panel.SetActive(true);
            EngineLoop.RunFrame();

            labButton.onClick.Invoke();

            Assert.Equal(BaseSceneType.Lab, BottomConroller.GetCurrentScene());
            Assert.True(lab.activeSelf);
            Assert.False(center.activeSelf);
            Assert.Same(labMusic, source.clip);
            Assert.True(source.isPlaying);

            centerButton.onClick.Invoke();
            Assert.True(center.activeSelf);
            Assert.False(lab.activeSelf);
            Assert.Equal("Center", source.clip.name);
        }
    }
}
