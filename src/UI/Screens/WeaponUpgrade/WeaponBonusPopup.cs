/*
 * Popup that shows a bonus skill's icon, title and "+N" amount read from an untyped context, with
 * an optional localized note. CloseScreen returns by posting "UIManager.back" on the main command
 * stream.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.WeaponUpgrade
{
    [UiScreen(Type = ScreenType.WeaponExperiencePopup)]
    public class WeaponBonusPopup : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _count;
        [SerializeField] private Image icon;
        [SerializeField] private Text _additionalInfoText;

        public void InitWithContext(object context)
        {
            var bonusSkill = context.GetFromContext<Skill>();

            // Starts at 0 and is passed by ref to be filled from the context; it is shown as the
            // "+N" count.
            var showFromLevel = 0;
            context.GetFromContext(ref showFromLevel);

            // Treated as a phrase key. When it is empty, the note text object is hidden and no
            // lookup is made.
            var additionalInfo = context.GetFromContext<string>();
            _additionalInfoText.gameObject.SetActive(additionalInfo.IsNonEmpty());

            if (additionalInfo.IsNonEmpty())
            {
                _additionalInfoText.text = Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(Storage.GetStorage(), additionalInfo);
            }

            icon.sprite = bonusSkill.LoadIconSprite();
            _title.text = bonusSkill.Title;
            _count.text = "+" + showFromLevel;
        }

        public void CloseScreen()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
        }
    }
}
