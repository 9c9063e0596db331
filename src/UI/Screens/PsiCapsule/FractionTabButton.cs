/*
 * A faction tab that shows its faction icon and turns pressed when the shared selection event
 * names its faction. Clicking publishes that event, and each subscribed tab sets its pressed flag
 * by comparing faction ids. The switch sound plays only when the clicked tab was not already
 * pressed. Init must run before clicks or events are handled.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using BaseScene;
using JetBrains.Annotations;
using ServerData;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.PsiCapsule
{
    public class FractionTabButton : MonoBehaviour
    {
        public const string EVENT_FRACTION_SELECT = "FractionTabButton.EVENT_FRACTION_SELECT";

        private const string ANIMATOR_IS_SELECTED_BOOL = "isPressed";

        [SerializeField]
        private List<Image> _icons;

        private Fractions _fraction;

        private CompositeDisposable _subscriptions;

        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void Init(Fractions fraction)
        {
            _fraction = fraction;

            foreach (Image icon in _icons)
            {
                icon.sprite = AtlasManager.Load(fraction.Icon);
            }

            // Each Init creates a fresh subscription and OnDisable disposes it, so a re-enabled
            // tab reacts to selections only after Init is called again.
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Fractions>(EVENT_FRACTION_SELECT, OnEventFractionSelect));
        }

        private void OnEventFractionSelect(Fractions fraction)
        {
            // Compares by Id, so different Fractions objects for the same faction still match.
            _animator.SetBool(ANIMATOR_IS_SELECTED_BOOL, _fraction.Id == fraction.Id);
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            // The animator's current pressed flag decides whether this click is a real tab switch.
            bool isPressed = _animator.GetBool(ANIMATOR_IS_SELECTED_BOOL);
            if (!isPressed)
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.PsiCapsuleTabSwitch);
            }

            CommandsStreams.Main.OnNext(EVENT_FRACTION_SELECT, _fraction);
        }

        public void Deselect()
        {
            _animator.SetBool(ANIMATOR_IS_SELECTED_BOOL, false);
        }
    }
}
