/*
 * Plays a click sound for a UI button by publishing a sound event name on the main command stream
 * whenever the button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ServerSide.UserInfoComponents
{
    [RequireComponent(typeof(Button))]
    public class ButtonSound : MonoBehaviour
    {
        [SerializeField] Type _buttonType;
        [SerializeField] string _okSoundEvent = "okClick";
        [SerializeField] string _cancelSoundEvent = "cancelClick";
        Button _button;

        void Awake()
        {
            _button = GetComponent<Button>();
            // The listener is added once in Awake and never removed, so it stays for the lifetime
            // of the Button.
            _button.onClick.AddListener(Play);
        }

        void Play()
        {
            // Ok buttons use the ok event name, which defaults to "okClick"; any other type uses
            // the cancel event name.
            var eventName = _buttonType == Type.Ok ? _okSoundEvent : _cancelSoundEvent;
            CommandsStreams.Main.OnNext("SoundManager.EventSound", eventName);
        }

        public enum Type
        {
            Ok,
            Cancel
        }
    }
}
