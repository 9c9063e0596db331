// The engine's part of a tool scene: the tool's object and the scene objects its serialized fields point at.
using System;
using System.IO;
using Balance;
using Balance.Settings;
using Network;
using ResourceManagment;
using Tools.GlobeHexEditor;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class ToolScenes
    {
        // A tool scene: its one object, with the scene objects its serialized fields point at.
        public static void Start(Type tool)
        {
            if (tool == typeof(BalanceAutotestTool))
            {
                // Before the tool, so that the fight's resources are there on the frame its games start.
                BalanceAutotestObjects();
            }
            var go = new GameObject(tool.Name);
            go.SetActive(false);
            Component component = go.AddComponent(tool);
            if (component is Tools.GlobeHexEditor.GlobeEditor)
            {
                var globe = new GameObject("Globe");
                globe.transform.SetParent(new GameObject("GlobeRoot", typeof(Animator)).transform);
                StartObjects.Set(component, "_globe", globe);
                StartObjects.Set(component, "_hexMesh", new Material(Shader.Find("Standard")));
                GlobeEditorObjects();
            }
            if (component is BalanceAutotestTool)
            {
                StartObjects.Set(component, "_gamesSettings", new[] { BalanceAutotestSettings() });
            }
            go.SetActive(true);
        }

        // The globe editor's scene: a camera outside the globe, looking at it (a label shows while its hex faces the camera),
        // the hexes' labels under a canvas and the flat grid's screenshot camera.
        private static void GlobeEditorObjects()
        {
            var camera = new GameObject("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, 10f);
            camera.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            GameObject labels = StartObjects.Child(canvas, "HexLabels");
            labels.SetActive(false);
            labels.AddComponent<RectTransform>();
            GameObject template = StartObjects.Child(labels, "HexLabel");
            template.AddComponent<RectTransform>();
            var label = template.AddComponent<HexLabel>();
            StartObjects.Set(label, "_text", template.AddComponent<Text>());
            StartObjects.Set(labels.AddComponent<HexLabels>(), "_labelTemplate", label);
            labels.SetActive(true);

            var screenshotCamera = new GameObject("ScreenshotCamera").AddComponent<Camera>();
            screenshotCamera.enabled = false;
            var screenshoter = new GameObject("FlatHexGridScreenshoter");
            screenshoter.SetActive(false);
            var flatGrid = screenshoter.AddComponent<FlatHexGridScreenshoter>();
            StartObjects.Set(flatGrid, "_screenshotCamera", screenshotCamera);
            StartObjects.Set(flatGrid, "_hexMaterial", new Material(Shader.Find("Standard")));
            StartObjects.Set(flatGrid, "_canvas", canvas.GetComponent<Canvas>());
            screenshoter.SetActive(true);
        }

        // The balance autotest's games: the sign-in objects (the storage and the user come from the game server), the
        // fight server that runs the games, the resources of the fight scene and its art placeholders.
        private static void BalanceAutotestObjects()
        {
            StartObjects.AddResources(Path.Combine(AppContext.BaseDirectory, "Resources"));
            var wrapper = new GameObject("ConsoleWrapper", typeof(ServerSide.ConsoleWrapper));
            new GameObject("AuthServer", typeof(AuthServerBehaviour)).transform.SetParent(wrapper.transform);
            StartObjects.CreateQualitySettings(wrapper);
            new GameObject("Server", typeof(Network.Server));
            new GameObject("FightResources", typeof(FightResources));

            // The fight's art and the gameplay scene's player circle.
            FightScene.RegisterArt();
            FightScene.CreatePlayerCircle();
        }

        // The tool's one settings entry: a few games of the game server's mission 2, its one fight, played by bot 1 with
        // the weapons 13 and 14 in co-op (so without a companion of the user's).
        private static AutotestGameSettings BalanceAutotestSettings()
        {
            var player = ScriptableObject.CreateInstance<PlayerInfoSettings>();
            player.Level = 1;
            player.BotId = 1;
            player.Armor = new ArmorSettings { ArmorAbilitiesId = new ArmorAbility[0] };
            player.MainWeapon = new WeaponSettings { WeaponId = 13 };
            player.SecondWeapon = new WeaponSettings { WeaponId = 14 };
            player.Items = new ItemCount[0];
            player.AdditionalSkills.Add(new SkillInfo("HP", 3200));
            player.AdditionalSkills.Add(new SkillInfo("PSI_POWER", 0));
            player.AdditionalSkills.Add(new SkillInfo("CONS_DAMAGE_SCALE", 100));
            player.AdditionalSkills.Add(new SkillInfo("CONS_HEALING_SCALE", 100));
            var companion = ScriptableObject.CreateInstance<CompanionInfoSettigs>();
            companion.CompanionId = 12;
            return new AutotestGameSettings
            {
                IsCoopMode = true,
                PlayerSettings = player,
                CompanionSettigs = companion,
                CountStarts = 3,
                SelectedGame = new SelectedGame { Type = SelectedGame.GameType.Mission, GameId = 2 }
            };
        }
    }

    // Holds the fight's resource manager, as the fight scene does: made once the asset bundles' manifest is there.
    internal class FightResources : MonoBehaviour
    {
        private IResourceManager _resourceManager;

        private void Update()
        {
            if (_resourceManager == null && AssetsLoader.GetManifest() != null)
            {
                _resourceManager = this.CreateResourceManager();
            }
        }
    }
}
