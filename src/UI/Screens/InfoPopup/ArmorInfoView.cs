/*
 * Fills the armor info popup from an Item taken from the context. It sets the title, hides every
 * ability label, then turns one label back on for each ability of the armor type, in list order.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using UI.TextWithInlinedObjects;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.InfoPopup
{
    [UiScreen(Type = ScreenType.ArmorInfoPopup)]
    public class ArmorInfoView : BaseInfoPopupView
    {
        [SerializeField] private Text _health;

        [SerializeField] private List<GameObject> _abilities;


        private Item _item;

        public override void InitWithContext(object context)
        {
            _item = context.GetFromContext<Item>();

            _title.text = _item.Title;

            // Hiding every label first means labels past this armor's ability count stay off, even
            // after an earlier item with more abilities.
            foreach (var ability in _abilities)
            {
                ability.SetActive(false);
            }

            var abilities = _item.TypeAsArmor().Abilities;
            for (int i = 0; i < abilities.Count; i++)
            {
                var ability = abilities[i];
                var label = _abilities[i];

                label.SetActive(true);
                label.GetComponent<TextWithInlinedImages>();
            }
        }
    }
}
