using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// Popup with the ability of the item in the context: its title and preview (the ability row)
    /// and its description.
    /// </summary>
    [UiScreen(Type = ScreenType.ItemAbility)]
    public class ItemAbilityScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private ItemAbilityRowView _abilityRow;
        [SerializeField] private Text _description;

        public void InitWithContext(object context)
        {
            var item = Utils.GetFromContext<Item>(context);
            _abilityRow.Init(item);
            _description.text = item.Ability.Description;
        }
    }
}
