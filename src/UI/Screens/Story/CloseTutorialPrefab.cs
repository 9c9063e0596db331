/*
 * Closes the tutorial wrapper screen, then sends the story controller a progress event with an
 * empty string.
 */
using UnityEngine;

namespace UI.Screens.Story
{
    public class CloseTutorialPrefab : MonoBehaviour
    {
        public void OnTouch()
        {
            CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.TutorialPrefabWrapper);
            CommandsStreams.Main.OnNext<string>("StoryController.EventStoryProgress", string.Empty);
        }
    }
}
