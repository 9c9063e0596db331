using System.IO;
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

        // The same craft by a user who owns no helicopter mod of the row's skill yet (the copy's lower rotor, its parts,
        // has no common skill): the row still sends the merge and its reward popup opens.
        [Fact]
        public void CraftRowSendsTheMergeWithNoModOfItsSkillOwned()
        {
            string data = StandInServer.DataCopy();
            string items = Path.Combine(data, "templates", "items.json");
            File.WriteAllText(items, File.ReadAllText(items).Replace("\"HELICOPTER_DISTANCE\": 10", ""));
            string config = Path.Combine(data, "config.json");
            var json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(config));
            json["settings"]["templates"]["shr/je/templates/items.json?1"]["md5"] = "2";
            File.WriteAllText(config, json.ToJsonString());
            try
            {
                TapsOn(data,
                    First("HangarButton"),
                    When(seen => true, "Craft"),
                    OnTop(ScreenType.CraftScreen, "TryCraft"),
                    When(seen => seen.Contains("buyItemMerge answered") && UIManager.GetTopScreen() == ScreenType.GetResourcePopup, "GetResourcePopup"));
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
