using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using ServerSide;
using ServerSide.UserInfoComponents;
using Tools.MRGS;
using UnityEngine;
using Xunit;

namespace Game.Tests.ServerSide
{
    public class BankPurchaseTests
    {
        static string DataFile(string name, [CallerFilePath] string here = "")
        {
            return Path.Combine(Path.GetDirectoryName(here), "Data", name);
        }

        // A bank purchase: the store knows the storage's product, the payment comes back unpaid, and the buyer hears
        // that it failed, with nothing thrown.
        [Fact]
        public void PurchaseFailsUnpaid()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var storage = new global::ServerData.Storage();
            var content = File.ReadAllText(DataFile("storage.json"));
            foreach (var table in ((Dictionary<string, object>) MiniJSON.Json.Deserialize(content)).Keys)
            {
                storage.AddFileText(table, content);
            }
            storage.AddFileText("bankItems", "{\"bankItems\": {\"1\": {\"id\": 1, \"title\": \"Gems\", \"picture\": \"\", \"location\": \"bank\"," +
                                             " \"type\": \"common\", \"paymentTypes\": [{\"platform\": \"android\", \"rateId\": \"gems_1\"}]}}}");
            var authServer = new AuthServer();
            CommandsStreams.Main.Subscribe<Action<global::ServerData.Storage, AuthServer>>(
                AuthServerBehaviour.EVENT_GET_STORAGE_AND_SERVER, answer => answer(storage, authServer));
            authServer.OnStorageLoaded(storage);
            // The controller lives as long as the app: it asks the store again, as its retry does.
            MrgsBankController.Instance().RequestProducts();

            bool? paid = null;
            CommandsStreams.Main.OnNext(BankPayments.EVENT_BUY_CONSUMABLE_WITH_CALLBACK, "gems_1", new Action<bool>(result => paid = result));

            Assert.False(paid);
        }
    }
}
