/*
 * Displays a tutorial prefab taken from the context, plus an optional additional prefab, as
 * children of this screen. InitWithContext replaces any earlier instances and records when touches
 * start to count. OnDisable destroys both instances. Once the delay has passed, OnTouch closes the
 * screen and sends the story-progress event.
 */
using UnityEngine;
using Assets.Scripts.Common;
using ServerSide.Time;

namespace UI.Screens.Dialog
{
    [UiScreen(Type = ScreenType.TutorialPrefabWrapper)]
    public class TutorialPrefabWrapperWindow : MonoBehaviour, IInitWithContext
    {
        private float _reactionStartTime;
        private StoryController.StoryItemPrefab _info;
        private GameObject _additionalObject;
        private GameObject _prefabInstance;

        public void InitWithContext(object context)
        {
            GameObject prefab = context.GetFromContext<GameObject>();
            if (_prefabInstance != null)
            {
                Destroy(_prefabInstance);
            }
            _prefabInstance = Instantiate(prefab, transform, false);

            _info = context.GetFromContext<StoryController.StoryItemPrefab>();

            // Example: Delay 1.5 at GameTime 20 means touches before 21.5 are ignored.
            _reactionStartTime = _info.Delay + GameTime.Time;

            if (_additionalObject != null)
            {
                Destroy(_additionalObject);
            }

            if (_info.AdditionalPrefab != null)
            {
                _additionalObject = Instantiate(_info.AdditionalPrefab, transform, false);
            }
        }

        /// <summary>
        /// Clears both references so that the next InitWithContext does not try to destroy objects
        /// that are already gone.
        /// </summary>
        private void OnDisable()
        {
            if (_additionalObject != null)
            {
                Destroy(_additionalObject);
                _additionalObject = null;
            }

            if (_prefabInstance != null)
            {
                Destroy(_prefabInstance);
                _prefabInstance = null;
            }
        }

        /// <summary>
        /// Nothing stops repeated sends, so every touch after the delay posts both commands again.
        /// </summary>
        public void OnTouch()
        {
            if (GameTime.Time < _reactionStartTime)
            {
                return;
            }

            CommandsStreams.Main.OnNext<ScreenType>("UIManager.closeScreen", ScreenType.TutorialPrefabWrapper);
            CommandsStreams.Main.OnNext("StoryController.EventStoryProgress", string.Empty);
        }
    }
}
