// The debug console's parts that its prefab holds beside the fields StartObjects fills: a named button for each of its
// actions, its toggles, its tab buttons and the import/export and IAP tabs, and the names a user clicks its lists' buttons by.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    internal static class ConsoleParts
    {
        // Each action's button is named after its handler; a cheat's button shows the cheat's state in its label.
        internal static void Add(global::UI.ConsoleManager console, global::UI.ConsolePushNotifications pushNotifications)
        {
            foreach (string action in new[] { "WinFight", "KillAllBots", "GiveAllOffers", "UnlockAllMissions", "GetAllEquipment", "AddResources", "RefreshGlobe",
                "CompleteActiveTask", "UpgradeBaseDefence", "OpenAllTechnologies", "SkipTutorialAndUpdateButtons", "OnFillPsiCapsuleClick", "AddPsiPower",
                "OnKillCompanion", "RestartMission", "ExitMission", "IncreaseTimeScale", "DecreaseTimeScale", "SetPrevQuality", "SetNextQuality",
                "ShowEnemiesScreen", "ShowBlurScreen", "ClearPrefs", "OnTestCrashClick", "ConnectToTestServer", "OnDownloadStorageButtonClick",
                "EnableGraphicsDebugLog", "ClearGraphicsDebugLog", "ShowNextDebugBlitResult", "ShowPrevDebugBlitResult", "CollectCamerasInfos", "SwitchDrawShadowMapState" })
            {
                Button(console.gameObject, action, console, action);
            }
            // A switch's button shows the switch's state in its label (the label field that its handler writes).
            foreach (string[] labelled in new[] { new[] { "SaveTutorialProgressLabel", "SaveTutorialProgressButton" },
                new[] { "ReconnectOnApplicationFocusLabel", "EnableReconnectOnApplicationFocus" }, new[] { "NetworkLoggingButtonLabel", "OnNetworkLoggingButtonClick" },
                new[] { "ErrorPopupButtonLabel", "OnErrorPopupButtonClick" }, new[] { "OnGuiEnabledLabel", "DisableDebug" }, new[] { "_enableHQVideoLabel", "OnEnableHQVideo" },
                new[] { "_assetsLoadingModeLabel", "OnChangeAssetsLoadingMode" } })
            {
                StartObjects.Set(console, labelled[0], Button(console.gameObject, labelled[1], console, labelled[1]));
            }
            Button(console.gameObject, "StartNewGame", console, "OnStartNewGameClick");
            console.ImmortalButtonLabel = Button(console.gameObject, "ImmortalMode", console, "ImmortalMode");
            console.OneShotButtonLabel = Button(console.gameObject, "OneShotMode", console, "OneShotMode");
            console.BlankShotButtonLabel = Button(console.gameObject, "BlankShotMode", console, "BlankShotMode");
            console.EndlessAmmoButtonLabel = Button(console.gameObject, "EndlessAmmo", console, "EndlessAmmoButton");
            Button(console.gameObject, "ShowAllPushNotifications", pushNotifications, "ShowAllPushNotifications");
            Toggle(console, "_showPlayerDamageToogle", "OnShowPlayerDamageLabelsToogle");
            Toggle(console, "_increaseDamageLabelsSize", "OnIncreaseDamageLabelsSizeToogle");
            Toggle(console, "_logBulletHitsToogle", null);
        }

        // The import/export tab: the dump's name, the export button and a button per dump of the user's.
        internal static GameObject ImportTab(global::UI.ConsoleManager console)
        {
            GameObject tab = StartObjects.Child(console.gameObject, "ImportExportTab", typeof(RectTransform));
            var import = tab.AddComponent<global::UI.ConsoleImportUserTab>();
            StartObjects.Set(import, "_savingDumpName", StartObjects.Child(tab, "DumpName", typeof(InputField)).GetComponent<InputField>());
            StartObjects.Set(import, "_buttonsGrid", StartObjects.Child(tab, "Dumps", typeof(RectTransform)).transform);
            GameObject dump = StartObjects.Prefab("DumpButton", typeof(Image), typeof(Button), typeof(ButtonName));
            Text label = StartObjects.Child(dump, "Label", typeof(Text)).GetComponent<Text>();
            var dumpButton = dump.AddComponent<global::UI.UserDumpButton>();
            StartObjects.Set(dumpButton, "_buttonName", label);
            Click(dump, dumpButton, "OnClick");
            StartObjects.Set(import, "_dumpButton", dumpButton);
            Button(tab, "Export", import, "ExportDump");
            return tab;
        }

        // The IAP tab: a button per bank item's and offer's SKU, named by its label (the SKU), whose tap asks the billing SDK
        // for that product.
        internal static GameObject IapTab(global::UI.ConsoleManager console)
        {
            GameObject tab = StartObjects.Child(console.gameObject, "IapTab", typeof(RectTransform));
            GameObject sku = StartObjects.Prefab("SkuButton", typeof(Image), typeof(Button), typeof(ButtonName));
            StartObjects.Child(sku, "Label", typeof(Text));
            StartObjects.Set(tab.AddComponent<global::UI.ConsoleIapTab>(), "_container", StartObjects.Container(tab, "Skus", sku));
            return tab;
        }

        // A tab's button, which shows its tab.
        internal static GameObject TabButton(global::UI.ConsoleManager console, string name, GameObject tab)
        {
            GameObject button = StartObjects.Child(console.gameObject, name, typeof(Image), typeof(Button));
            StartObjects.Child(button, "Label", typeof(Text));
            Click(button, console, "SetActiveTab").Argument = tab;
            return button;
        }

        internal static PersistentClick Click(GameObject button, Component target, string method)
        {
            var click = button.AddComponent<PersistentClick>();
            click.Target = target;
            click.Method = method;
            return click;
        }

        private static Text Button(GameObject parent, string name, Component target, string method)
        {
            GameObject button = StartObjects.Child(parent, name, typeof(Image), typeof(Button));
            Click(button, target, method);
            return StartObjects.Child(button, "Label", typeof(Text)).GetComponent<Text>();
        }

        private static void Toggle(global::UI.ConsoleManager console, string field, string method)
        {
            GameObject toggle = StartObjects.Child(console.gameObject, field.TrimStart('_'), typeof(Toggle));
            if (method != null)
            {
                Click(toggle, console, method);
            }
            StartObjects.Set(console, field, toggle.GetComponent<Toggle>());
        }
    }

    // The name a user clicks a console list's button by: its label's text (a preset's title, a dump's name, a row's title),
    // or for a row without one its row's name, numbered in its list (the money editor's rows show only an icon); the
    // copies of a prefab are all named "...(Clone)", and a pooled copy shows another item later.
    internal class ButtonName : MonoBehaviour
    {
        public Transform Row;

        private void Update()
        {
            Transform row = Row != null ? Row : transform;
            string label = row.GetComponentInChildren<Text>(true).text;
            name = label.Length > 0 ? label : row.name.EndsWith("(Clone)") ? row.name.Replace("(Clone)", " " + (row.GetSiblingIndex() + 1)) : row.name;
        }
    }
}
