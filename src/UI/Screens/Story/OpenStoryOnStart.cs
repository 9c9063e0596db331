/*
 * Starts the story with the configured identifier each time the base finishes loading, whether or
 * not it is the first load.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.Story
{
    public class OpenStoryOnStart : MonoBehaviour
    {
        [SerializeField]
        private string _identifier;
        private Yarx.CompositeDisposable _subscriptions;

        private void Awake()
        {
            _subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<bool>("ConnectionScreensController.BaseLoaded", OnBaseLoaded));
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnBaseLoaded(bool firstTime)
        {
            StoryController.Log("Start story {0} on start".F(_identifier));
            // The identifier is sent as it stands; the firstTime flag is not checked.
            CommandsStreams.Main.OnNext("StoryController.EventStoryStart", _identifier);
        }
    }
}
