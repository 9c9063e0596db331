/*
 * Popup comparing an item before and after a grade evolution. The context must hold an IItemInfo
 * array with at least two entries: index 0 is the current item and index 1 is the item at its next
 * grade. Names, image and all four skill values come from the first entry. The second entry
 * supplies the next grade icon and the class used for the level count.
 */
using ServerData;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
    [UiScreen(Type = ScreenType.PopupEvolveItem)]
    public class PopupEvolveItem : MonoBehaviour, IInitWithContext
    {
        [SerializeField]
        protected Text _titleStart;

        [SerializeField]
        protected Text _titleEnd;

        [SerializeField]
        protected Image _itemImage;

        [SerializeField]
        protected Image _currentGradeIcon;

        [SerializeField]
        protected Image _nextGradeIcon;

        [SerializeField]
        protected Text _skillValueCurrentLevel;

        [SerializeField]
        protected Text _skillValueCurrentLevelOnNextGrade;

        [SerializeField]
        protected Text _skillValueMaxLevel;

        [SerializeField]
        protected Text _skillValueMaxLevelOnNextGrade;

        [SerializeField]
        protected Text _paramName;

        [SerializeField]
        protected Image _paramIcon;

        [SerializeField]
        protected SetPhrase _gotLevelPhrase;

        public void InitWithContext(object context)
        {
            var info = Assets.Scripts.Common.Utils.GetFromContext<IItemInfo[]>(context);
            var itemInfo = info[0];
            var itemInfoNext = info[1];

            _titleStart.text = itemInfo.Item.FirstName;
            _titleEnd.text = itemInfo.Item.SecondName;
            _itemImage.sprite = StorageAtlasExt.LoadSprite(itemInfo.Item);
            _currentGradeIcon.sprite = itemInfo.LoadGradeImage();
            _nextGradeIcon.sprite = itemInfoNext.LoadGradeImage();

            // Each value is rounded for display with Mathf.RoundToInt, which rounds halves to
            // even, so 12.5 shows as 12 and 13.5 as 14.
            _skillValueCurrentLevel.text = Mathf.RoundToInt(itemInfo.GetParamValueCurrentLevel()).ToString();
            _skillValueCurrentLevelOnNextGrade.text = Mathf.RoundToInt(itemInfo.GetParamValueCurrentLevelOnNextGrade()).ToString();
            _skillValueMaxLevel.text = Mathf.RoundToInt(itemInfo.GetParamValueMaxLevel()).ToString();
            _skillValueMaxLevelOnNextGrade.text = Mathf.RoundToInt(itemInfo.GetParamValueMaxLevelOnNextGrade()).ToString();
            _paramName.text = itemInfo.Item.GetSkillTitle();
            _paramIcon.sprite = itemInfo.Item.GetSkillIcon();

            // Example: next grade class LevelMax 30 and current Level 10 give 30 - 10 - 1 = 19,
            // which is passed to the phrase.
            int gotLevel =
                itemInfoNext.GetCurrentClass().LevelMax - itemInfo.Level - 1;
            _gotLevelPhrase.UpdatePhrase(gotLevel);
        }
    }
}
