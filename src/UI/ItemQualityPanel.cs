/*
 * Shows an item's grade image and, when a level label is assigned, its level as "level/max"
 * counted from one.
 */
using JetBrains.Annotations;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Common;

namespace UI
{
    public class ItemQualityPanel : MonoBehaviour
    {
        [SerializeField]
        [CanBeNull]
        private Text _levelLabel;
        [SerializeField] private Image _gradeImage;

        public void SetVisible(bool isVisible)
        {
            if (_levelLabel != null)
            {
                _levelLabel.gameObject.SetActive(isVisible);
            }
            _gradeImage.gameObject.SetActive(isVisible);
        }

        public void Init(IItemInfo item)
        {
            if (_levelLabel != null)
            {
                // Levels are zero-based, so Level 2 of MaxLevel 4 is shown as 3/5.
                _levelLabel.text = Utils.F("{0}/{1}", item.Level + 1, item.MaxLevel + 1);
            }
            _gradeImage.sprite = item.LoadGradeImage();
        }
    }
}
