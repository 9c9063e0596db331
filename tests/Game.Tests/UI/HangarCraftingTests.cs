using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using UI.Screens.Common;
using UI.Screens.Helicopters;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.UI
{
    public class HangarCraftingTests
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, Private).SetValue(target, value);
        }

        // The storage of the server-side tests, with two helicopter mods of one skill and the recipe that merges three
        // of the lower into the higher.
        static Storage NewStorage([CallerFilePath] string here = "")
        {
            var storage = new Storage();
            var content = File.ReadAllText(Path.Combine(Path.GetDirectoryName(here), "..", "ServerSide", "Data", "storage.json"));
            foreach (var table in ((Dictionary<string, object>) MiniJSON.Json.Deserialize(content)).Keys)
            {
                storage.AddFileText(table, content);
            }
            storage.AddFileText("weaponsClass", "{'weaponsClass': {'1': {'id': 1, 'letter': 'A', 'order': 1}, '2': {'id': 2, 'letter': 'B', 'order': 2}}}".Replace('\'', '"'));
            storage.AddFileText("skills", "{'skills': {'5': {'id': 5, 'code': 'DISTANCE'}}}".Replace('\'', '"'));
            storage.AddFileText("items", ("{'items': {" +
                "'20': {'id': 20, 'title': 'Rotor A', 'type': {'choice': 'helicopterMod', 'class': 'A'}, 'commonSkills': {'DISTANCE': 10}}," +
                "'21': {'id': 21, 'title': 'Rotor B', 'type': {'choice': 'helicopterMod', 'class': 'B'}, 'commonSkills': {'DISTANCE': 20}}}}").Replace('\'', '"'));
            storage.AddFileText("itemRecipes", "{'itemRecipes': {'30': {'id': 30, 'outcomeItem': 21, 'outcomeCount': 1, 'items': {'20': 3}, 'buyPrice': [{'moneyType': 1, 'money': 100}]}}}".Replace('\'', '"'));
            return storage;
        }

        // A part slot as the row's prefab holds it.
        static CraftItemPart Part(string name)
        {
            var go = new GameObject(name);
            var part = go.AddComponent<CraftItemPart>();
            Set(part, "_image", go.AddComponent<Image>());
            Set(part, "_grade", new GameObject("Grade").AddComponent<Image>());
            Set(part, "_animator", go.AddComponent<Animator>());
            return part;
        }

        // The hangar's craft screen: the row of the DISTANCE recipe, filled by its Initialize, and its craft button
        // with three lower mods and the price owned: the merge goes to the server, and its handler applies the craft at
        // once (the mods and the price spent, the higher mod added) and reports its success to the row.
        [Fact]
        public void CraftRowSendsTheMergeOfItsRecipe()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var storage = NewStorage();
            var authServer = new AuthServer();
            CommandsStreams.Main.Subscribe<Action<Storage, AuthServer>>(AuthServerBehaviour.EVENT_GET_STORAGE_AND_SERVER, answer => answer(storage, authServer));
            authServer.OnStorageLoaded(storage);
            authServer.UserInfo.CurrentValue.UpdateData(storage, new Dictionary<string, object>
            {
                {"items", new Dictionary<string, object> {{"20", new Dictionary<string, object> {{"count", 3}}}}},
                {"money", new Dictionary<string, object> {{"1", 500}}}
            });
            var sent = new List<GameCommandBase>();
            CommandsStreams.Main.Subscribe<GameCommandBase>("AuthServerBehaviour.sendCommand", command =>
            {
                sent.Add(command);
                authServer.Handle(command, false);
            });

            var go = new GameObject("CraftRow");
            go.SetActive(false);
            var row = go.AddComponent<CraftRow>();
            Set(row, "_animator", go.AddComponent<Animator>());
            Set(row, "_resultItem", Part("Result"));
            var price = new GameObject("Price");
            var priceItem = price.AddComponent<ResourceItem>();
            Set(priceItem, "_icon", price.AddComponent<Image>());
            Set(priceItem, "_countLabel", new GameObject("Count").AddComponent<Text>());
            Set(row, "_price", priceItem);
            Set(row, "_hiddenItemsCount", new GameObject("Hidden").AddComponent<Text>());
            Set(row, "_parts", new List<CraftItemPart> { Part("Part1"), Part("Part2"), Part("Part3") });
            go.SetActive(true);
            EngineLoop.RunFrame();
            var recipe = (ItemRecipes) new CraftItemsAdapter("DISTANCE").GetItem(0);
            row.Initialize(recipe, "DISTANCE");

            row.TryCraft();

            var merge = Assert.IsType<BuyItemMerge>(Assert.Single(sent));
            Assert.Equal("buyItemMerge", merge.CommandEvent);
            Assert.Equal(30, merge.RecipeId);
            var userInfo = authServer.UserInfo.CurrentValue;
            Assert.Equal(0, userInfo.Items.Find(item => item.Id == 20).Count.CurrentValue);
            Assert.Equal(1, userInfo.Items.Find(item => item.Id == 21).Count.CurrentValue);
            Assert.Equal(400, userInfo.GetMoneyCount("1"));
            Assert.True(go.GetComponent<Animator>().GetBool("Evolve"));
        }
    }
}
