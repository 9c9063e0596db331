/*
 * Popup announcing a new or upgraded helicopter. The context supplies the helicopter, an optional
 * close callback and an optional bool array whose first value selects the upgrade animation.
 * Distance and capacity bars show the previous helicopter's value as a fraction of the new one, so
 * the bar grows toward full when the animation shows the upgrade. The close callback runs when the
 * screen is disabled.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.ServerData;

namespace UI.Screens.NewItems
{
    [UiScreen(Type = ScreenType.NewHelicopterPopup)]
    public class NewHelicopterScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField] Text _headerLabel;
        [SerializeField] Text _title;
        [SerializeField] Text _description;
        [SerializeField] Image _image;
        
        [SerializeField] HelicopterPropety _distance;
        [SerializeField] HelicopterPropety _capacity;
        [SerializeField] HelicopterPropety _attack;
        [SerializeField] HelicopterPropety _speed;

        Action _closeCallback;

        public virtual void InitWithContext(object context)
        {
            var storage = Storage.GetStorage();
            var helicopter = Utils.GetFromContext<Helicopter>(context);
            _closeCallback = Utils.GetFromContext<Action>(context);

            InitAnimator(context);

            // Header and title are optional and are filled only when both are assigned.
            if (_headerLabel != null && _title != null)
            {
                _headerLabel.text = GeneratorUtils.GetPhrase(storage, "NewHelicopterUpperText");
                _title.text = helicopter.Title;
                foreach (var label in _title.GetComponentsInChildren<Text>())
                {
                    label.text = helicopter.Title;
                }
            }
            _description.text = GeneratorUtils.GetPhrase(storage, "NewHelicopterBottomText");
            _image.sprite = StorageAtlasExt.LoadSprite(helicopter);

            // With no previous helicopter the helicopter is compared with itself, so each ratio is
            // 1.
            var prevHelicopter = HelicopterUtils.GetPrevHelicopter(helicopter) ?? helicopter;
            // Holding the current values as float makes the division fractional; for example, a
            // previous distance of 80 against 100 gives a bar of 0.8.
            float dC = helicopter.GetModifiedDistance();
            float cC = helicopter.GetModifiedCapacity();
            _distance.UpdateView(helicopter.GetModifiedDistance(), prevHelicopter.GetModifiedDistance() / dC);
            _capacity.UpdateView(helicopter.GetModifiedCapacity(), prevHelicopter.GetModifiedCapacity() / cC);
        }

        void InitAnimator(object context)
        {
            var args = Utils.GetFromContext<bool[]>(context);
            // A missing array or an empty one means not an upgrade.
            var isUpgrade = args != null && args.FirstOrDefault();
            var animator = GetComponent<Animator>();
            animator.SetBool("isUpgrade", isUpgrade);
        }
        
        void OnDisable()
        {
            // Runs on every disable, including a close through the back event.
            _closeCallback.SafeInvoke();
        }

        public void Close()
        {
            CommandsStreams.Main.OnNext(UIManager.EVENT_BACK);
        }
    }
}
