using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// Row with the title and picture of the kit an item belongs to.
    /// </summary>
    public class ItemKitRowView : MonoBehaviour
    {
        [SerializeField] private Text _title;
        [SerializeField] private Image _picture;

        public void Init(Item item)
        {
            if (!item.IsIncludedInKit())
            {
                return;
            }

            var kit = item.GetKit();
            _title.text = kit.Title;
            if (_picture != null)
            {
                _picture.sprite = Tools.AtlasManager.Load(kit.Picture);
            }
        }
    }
}
