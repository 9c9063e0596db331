using System.Linq;
using ServerSide;
using Xunit;
using static Game.Tests.UI.BaseJobsTests;

namespace Game.Tests.UI
{
    public class HangarCraftingTests
    {
        // The hangar's craft screen from the start's Base: the row of the helicopter mods' recipe, with its three lower mods
        // and its price owned, sends the merge (buyItemMerge); its row's clip (the Evolve trigger's) then opens the reward
        // popup by itself, no tap, with the higher mod added and the price spent.
        [Fact]
        public void CraftRowSendsTheMergeOfItsRecipe()
        {
            var user = UserInfo.GetUserInfo;
            Taps(
                First("HangarButton"),
                When(seen => true, "Craft"),
                // The row's result (a CraftItemPart) shows its button, which opens its item's information.
                When(seen => UIManager.GetTopScreen() == ScreenType.CraftScreen && UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Any(button =>
                    button.name == "OpenInformationPopup" && button.isActiveAndEnabled && button.GetComponentInParent<global::UI.Screens.Helicopters.CraftItemPart>() != null), "TryCraft"),
                When(seen => seen.Contains("buyItemMerge answered") && UIManager.GetTopScreen() == ScreenType.GetResourcePopup
                    && user().Items.Find(item => item.Id == 21).Count.CurrentValue == 1 && user().Items.Find(item => item.Id == 20).Count.CurrentValue == 0
                    && user().GetMoneyCount("1") == 900, "GetResourcePopup"));
        }
    }
}
