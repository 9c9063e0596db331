using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// Popup with the kit in the context: its title, its picture and a row for each of its items
    /// (the item's title and icon).
    /// </summary>
    [UiScreen(Type = ScreenType.ItemKit)]
    public class ItemKitScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private Text _title;
        [SerializeField] private Image _picture;
        [SerializeField] private ContainerManager _items;

        public void InitWithContext(object context)
        {
            var kit = Utils.GetFromContext<ItemSets>(context);
            _title.text = kit.Title;
            _picture.sprite = Tools.AtlasManager.Load(kit.Picture);
            _items.Clear();
            _items.FillWithItems(kit.Items, (kitItem, go) =>
            {
                go.GetComponent<Text>().text = kitItem.ItemId.Title;
                go.GetComponentInChildren<Image>().sprite = kitItem.ItemId.LoadSprite();
            });
        }
    }
}
