/*
 * One-time popup that shows the user's best weapon icons for a fraction's recommended weapon
 * kinds. Static entry points check and set a PlayerPrefs flag, then open the screen with the
 * mission or terror wrapped in ContextWrapper. InitWithContext reads the fraction back and fills
 * the icons.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare
{
    [UiScreen(Type = ScreenType.XsiInfoPopup)]
    public class XsiInfoPopup : MonoBehaviour, IInitWithContext
    {
        /// <summary>
        /// Once this PlayerPrefs key exists, the popup never opens again on this device.
        /// </summary>
        private const string XSI_INFO_POPUP_SHOWN = "XSI_INFO_POPUP_SHOWN";

        [SerializeField] private List<Image> _weaponIcons;

        /// <summary>
        /// The mission and terror constructors take the fraction; the object constructor leaves
        /// Fraction null, so InitWithContext returns without changing any icon.
        /// </summary>
        private sealed class ContextWrapper
        {
            public ContextWrapper(Mission mission)
            {
                Fraction = mission.Fraction;
            }

            public ContextWrapper(Terror terror)
            {
                Fraction = terror.Fraction;
            }

            public ContextWrapper(object other)
            {
            }

            public Fractions Fraction { get; private set; }
        }

        public void InitWithContext(object context)
        {
            var userInfo = UserInfo.GetUserInfo();

            var contextWrapper = context.GetFromContext<ContextWrapper>();
            var fraction = contextWrapper.Fraction;
            if (fraction == null) return;

            var weaponInfos = fraction.WeaponRecomendation
                .Select(r => userInfo.GetBestWeapon(r.WeaponKind))
                .ToList();

            // Icons and recommendations are paired up to the shorter count: with 3 icons and 5
            // recommendations, only the first 3 are filled.
            for (int i = 0, max = Mathf.Min(_weaponIcons.Count, weaponInfos.Count); i < max; i++)
            {
                var weaponInfo = weaponInfos[i];
                // A kind with no best weapon leaves that icon unchanged.
                if (weaponInfo == null) continue;

                _weaponIcons[i].sprite = weaponInfos[i].Item.LoadSprite();
            }
        }

        public static void OpenXsiInfoPopupIfNecessary(Terror terror)
        {
            if (CanOpenXsiInfoPopup())
            {
                OpenXsiInfoPopup(Utils.WrapToContext(new ContextWrapper(terror)));
            }
        }

        public static void OpenXsiInfoPopupIfNecessary(Mission mission)
        {
            // Only the mission with Id 1773 passes. Other missions return before
            // CanOpenXsiInfoPopup, so they do not use up the one-time flag.
            if (mission.Id != 1773) return;
            if (CanOpenXsiInfoPopup())
            {
                OpenXsiInfoPopup(Utils.WrapToContext(new ContextWrapper(mission)));
            }
        }

        /// <summary>
        /// C# prefers the non-generic overloads for Mission and Terror arguments. Inside this
        /// method T is unconstrained, so it always uses the object constructor, and the popup opens
        /// without a fraction.
        /// </summary>
        public static void OpenXsiInfoPopupIfNecessary<T>(T other)
        {
            if (CanOpenXsiInfoPopup())
            {
                OpenXsiInfoPopup(Utils.WrapToContext(new ContextWrapper(other)));
            }
        }

        private static void OpenXsiInfoPopup(object context)
        {
            UIManager.OpenScreen(ScreenType.XsiInfoPopup, context);
        }

        /// <summary>
        /// The check also sets the flag, so only the first successful call returns true.
        /// </summary>
        private static bool CanOpenXsiInfoPopup()
        {
            if (PlayerPrefs.HasKey(XSI_INFO_POPUP_SHOWN)) return false;

            PlayerPrefs.SetInt(XSI_INFO_POPUP_SHOWN, 1);
            return true;
        }
    }
}
