using System.Linq;
using UI.Screens.SpecialOffers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.UI.BaseJobsTests;

namespace Game.Tests.UI
{
    public class ItemPopupsTests
    {
        static string[] Texts<T>() where T : Component
        {
            return Object.FindObjectOfType<T>().GetComponentsInChildren<Text>().Select(text => text.text).ToArray();
        }

        // Armor 15's offer (the Hq's offers list, once GiveAllOffers has made it active): its Ability shows the ability's
        // title and text, its Kit the kit's title and a row for each of the kit's items.
        [Fact]
        public void ArmorOfferShowsItsAbilityAndKit()
        {
            string[] ability = null;
            string[] kit = null;
            Taps(
                First("GiveAllOffers"),
                When(seen => seen.Contains("debugGiveAllOffers answered"), "HqButton"),
                When(seen => true, "OffersTerminal"),
                OnTop(ScreenType.SpecialOffers, "SpecialOfferListItem"),
                OnTop(ScreenType.ArmorOfferScreen, "Ability"),
                When(seen => UIManager.GetTopScreen() == ScreenType.ItemAbility && (ability = Texts<ItemAbilityScreen>()) != null, "CloseButton"),
                OnTop(ScreenType.ArmorOfferScreen, "Kit"),
                When(seen => UIManager.GetTopScreen() == ScreenType.ItemKit && (kit = Texts<ItemKitScreen>()) != null, "CloseButton"));
            Assert.Equal(new[] { "Shield", "Takes the first hit" }, ability);
            Assert.Equal(new[] { "Armor kit", "Heavy armor", "Rifle" }, kit);
        }
    }
}
