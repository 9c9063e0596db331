/*
 * Runs the chest-opening animation screen. On init it reads the chest context and aims the chest
 * camera at the raw image. It then asks the chest loader, over the main command stream, to load
 * the chest and call back when done. The callback waits the chest open time and sends the chest
 * item open command. A separate timer sends a back command after the auto-close time. Disabling
 * the screen releases the camera target and publishes the close event.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UI.Screens.Chests
{
    [UiScreen(Type = ScreenType.OpenChestAnimScreen)]
    public class OpenChestAnimScreen : MonoBehaviour, IInitWithContext
    {
        public const string EVENT_CLOSE_ANIMATION = "OpenChestAnimScreen." + "EventCloseAnimation";

        [SerializeField] private Text _title;
        [SerializeField] private RawImage _chestImage;
        [SerializeField] private float _chestOpenTime;
        [SerializeField] private float _autoCloseTime;

        private ChestScreenContext _chestContext;

        public void InitWithContext(object context)
        {
            _chestContext = Utils.GetFromContext<ChestScreenContext>(context);
            // The title is set one frame later, upper-cased from the chest's title.
            StartCoroutine(Utils.DoFrameLater(this, () => { _title.text = _chestContext.Chest.Chest.Title.ToUpper(); }));
            Utils.StartDelayedCoroutine(this, _autoCloseTime, SkipShowing);
            ScreenModelView.SetCameraTarget(_chestImage, ScreenType.ChestScreen);
            CommandsStreams.Main.OnNext("ChestLoader.EVENT_LOAD_CHEST", _chestContext.Chest.Chest, new System.Action(StartShowChestItem));

            // Light probes are applied only when the CoreGameplay scene is currently loaded;
            // otherwise nothing happens.
            SetLightProbes();
        }

        private void OnDisable()
        {
            ScreenModelView.UnsetCameraTarget(ScreenType.ChestScreen);
            CommandsStreams.Main.OnNext(EVENT_CLOSE_ANIMATION);
        }

        private void StartShowChestItem()
        {
            Utils.StartDelayedCoroutine(this, _chestOpenTime, () => CommandsStreams.Main.OnNext("ChestItem.Open"));
        }

        [UsedImplicitly]
        public void SkipShowing()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
        }

        private void SetLightProbes()
        {
            string loc = "CoreGameplay";
            if (IsSceneOpen(loc))
            {
                var scene = SceneManager.GetSceneByName(loc);
                StartCoroutine(LightProbesContainer.SetLightProbesRoutine(scene));
            }
        }

        private static bool IsSceneOpen(string name)
        {
            // Checks every loaded scene by exact, case-sensitive name.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                if (SceneManager.GetSceneAt(i).name.Equals(name))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
