/*
 * Runs the screen where the player moves free experience onto a weapon. The context supplies the
 * weapon and a maximum amount, and the selectable amount is capped by both that maximum and the
 * free experience for the weapon kind. Plus and minus buttons step the amount within that range,
 * button states follow the amount, and buying sends a WeaponExpBuyCommand and leaves the screen.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;
using UI.Screens;
using GamePlay;
using UI.Screens.WeaponUpgrade;
using UnityEngine;
using UnityEngine.UI;

namespace ServerSide.UserInfoComponents
{
    [UiScreen(Type = ScreenType.ExchangeWeaponExperience)]
    public class ExchangeWeaponExperience : MonoBehaviour, IInitWithContext
    {
        [SerializeField] Text _freeExperience;
		[SerializeField] Text _currentExperience;
        [SerializeField] Image[] _weaponExperienceIcons;
        [SerializeField] WeaponIcons _weaponIcons;

        [SerializeField] GameObject _increaseButton;
        [SerializeField] GameObject _decreaseButton;
        [SerializeField] GameObject _buyButton;
        int _currentValue;
        int _maxAvailableExperience;
        [SerializeField] int _deltaValue = 30;

        WeaponInfo _weaponInfo;

        public void InitWithContext(object context)
        {
            _weaponInfo = Utils.GetFromContext<WeaponInfo>(context);
            // The maximum arrives in the context as a wrapped int next to the WeaponInfo.
            var maxWeaponExp = Utils.GetFromContext<Utils.Wrapper<int>>(context).Value;

            var freeExp = WeaponUtils.GetWeaponExp(_weaponInfo.ItemWeapon.Kind.Type);
            // A maximum of 100 with 70 free experience caps the choice at 70, and the amount
            // starts at that cap.
            _maxAvailableExperience = Mathf.Min(maxWeaponExp, freeExp);
            _freeExperience.text = freeExp.ToString();
            foreach (var icon in _weaponExperienceIcons)
                icon.sprite = GetWeaponIcon(_weaponInfo.ItemWeapon.Kind.Type);
            _currentValue = _maxAvailableExperience;
            UpdateText();
        }

        Sprite GetWeaponIcon(WeaponKinds kind)
        {
            var expCode = AdminInfo.GetWeaponExpMoneyCode(kind);
            var iconData = _weaponIcons.WeaponExpIcons.Find(icon => icon.Type == expCode);
            // Null when the icon set has no entry for the kind's experience money code.
            return iconData != null ? iconData.Icon : null;
        }

        public void IncreaseValue()
        {
            // With a step of 30 and a cap of 70, increases from 0 go 30, 60, 70.
            _currentValue = Mathf.Clamp(_currentValue + _deltaValue, 0, _maxAvailableExperience);
            UpdateText();
        }

        public void DecreaseValue()
        {
            _currentValue = Mathf.Clamp(_currentValue - _deltaValue, 0, _maxAvailableExperience);
            UpdateText();
        }

        void UpdateText()
        {
            UpdateAllButtons();
            _currentExperience.text = _currentValue.ToString();
        }

        void UpdateButtonState(GameObject button, bool isAvailable)
        {
            // Availability is shown only through the Animator's "isOff" flag; the button object
            // stays active.
            button.GetComponent<Animator>().SetBool("isOff", !isAvailable);
        }

        void UpdateAllButtons()
        {
            UpdateButtonState(_buyButton, _currentValue != 0);
            UpdateButtonState(_decreaseButton, _currentValue != 0);
            UpdateButtonState(_increaseButton, _currentValue != _maxAvailableExperience);
        }

        public void BuyWeaponExperience()
        {
            // A zero amount sends nothing and keeps the screen open.
            if (_currentValue <= 0)
                return;

            var cmdData = new WeaponExpBuyCommand(_weaponInfo.Item.Id, _currentValue)
                              {
                                  OnError = Debug.LogError,
                                  OnSuccess = data => { }
                              };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", cmdData);

            // The screen closes right after the command is queued, without waiting for OnSuccess
            // or OnError.
            CloseScreen();
        }

        public void CloseScreen()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
        }
	}
}
