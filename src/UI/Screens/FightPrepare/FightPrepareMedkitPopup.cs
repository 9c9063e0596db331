/*
 * Implements a popup, opened with a context carrying an Action, that checks whether the player
 * owns any medkit with a positive count. The result is stored in the animator's isEmpty bool. The
 * red button runs the supplied action and closes the popup. The green button either sends the
 * player to the base production screen's medic tab, passing the largest available medkit, or
 * simply goes back when medkits exist.
 */
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using System;
using UI.Screens.WeaponProduction;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare
{
    [UiScreen(Type = ScreenType.NoMedkitItems)]
    public class FightPrepareMedkitPopup : MonoBehaviour, IInitWithContext
    {
        public const string ANIM_BOOL_IS_EMPTY = "isEmpty";

        private Animator _animator;
        private UserInfo _userInfo;
        private Action _action;

        public Animator Animator {
            get { return _animator != null ? _animator : (_animator = GetComponent<Animator>()); }
        }

        public bool IsEmpty {
            get { return Animator.GetBool(ANIM_BOOL_IS_EMPTY); }
            set { Animator.SetBool(ANIM_BOOL_IS_EMPTY, value); }
        }

        public void InitWithContext(object context)
        {
            _action = context.GetFromContext<Action>();

            // The user info is fetched on the first call and reused on later ones.
            _userInfo = _userInfo ?? (_userInfo = UserInfo.GetUserInfo());
            var item = _userInfo.Items.Find(info => info.Item.IsMedicItem() && info.Count.CurrentValue > 0);

            IsEmpty = item == null;
        }

        public void OnRedButtonClick()
        {
            // _action comes from InitWithContext's context, so this handler relies on that having
            // run. The action runs before the popup is closed.
            _action();
            UIManager.CloseScreen(ScreenType.NoMedkitItems);
        }

        public void OnGreenButtonClick()
        {
            if (IsEmpty)
            {
                CommandsStreams.Main.OnNext("UIManager.EventGoToScreenWithType", ScreenType.Base);
                var tabType = new Utils.Wrapper<WeaponProductionScreen.TabType>(WeaponProductionScreen.TabType.Medic);
                // The production screen receives both the tab to open and the user's largest
                // available medkit in one context.
                var sceneContext = Utils.WrapToContext(tabType, _userInfo.LargestAvailableMedkit);
                BottomConroller.OpenScreen(BottomConroller.BaseSceneType.Production, ScreenType.WeaponProduction, sceneContext);
            }
            else
            {
                CommandsStreams.Main.OnNext("UIManager.back");
            }
        }
    }
}
