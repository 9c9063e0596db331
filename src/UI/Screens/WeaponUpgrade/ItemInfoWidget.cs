/*
 * Shows an item's two names, its grade icon and its level from an IItemInfo.
 */
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Screens.WeaponUpgrade
{
  public class ItemInfoWidget : MonoBehaviour
  {
    [SerializeField] private Text _firstTitle;
    [SerializeField] private Text _secondTitle;
    [SerializeField] private Image _gradeIcon;
    [SerializeField] private Text _level;
    
    public void Initialize(IItemInfo data)
    {
      _firstTitle.text = data.Item.FirstName;
      _secondTitle.text = data.Item.SecondName;

      // Both values get 1 added for display, so Level 0 with MaxLevel 4 reads "1/5".
      int lvl = data.Level + 1;
      int maxLvl = data.MaxLevel + 1;
      
      _level.text = lvl + "/" + maxLvl;

      _gradeIcon.sprite = data.LoadGradeImage();
    }
  }
}
