/*
 * Each test builds a fresh Storage, feeds it JSON through AddFileText under a table name, and
 * checks what the lookups return. The JSON carries the table name as its top-level key. References
 * between tables, such as grade letters and money codes, resolve to the instances held in the
 * other table, so the tests load each referenced table first. The grade test also answers the
 * storage request on CommandsStreams.Main, and the last test runs the code generator on a
 * temporary directory.
 */
using System.Collections.Generic;
using System.IO;
using ServerData;
using ServerSide.UserInfoComponents;
using Xunit;

namespace Game.Tests.ServerData
{
    public class StorageTests
    {
        [Fact]
        public void TableFileFillsItsDictionaryAndResolvesReferences()
        {
            var storage = new Storage();
            storage.AddFileText("moneyTypes", "{\"moneyTypes\": {\"1\": {\"id\": 1, \"code\": 2, \"title\": \"Gems\"}}}");
            storage.AddFileText("weaponsClass", "{\"weaponsClass\": {\"3\": {\"id\": 3, \"letter\": \"B\", \"dpsMax\": 2.5}}}");
            // The C# literal yields the JSON text Hawk\\nII, which decodes to a backslash followed
            // by n; the assertion below expects Storage to turn that pair into a real newline.
            storage.AddFileText("helicopters", "{\"helicopters\": {\"7\": {\"id\": 7, \"title\": \"Hawk\\\\nII\", \"distance\": 200," +
                                               " \"grade\": \"B\", \"price\": [{\"moneyType\": 2, \"money\": 500}]}}}");

            var helicopter = storage.GetHelicopter(7);
            Assert.Equal("Hawk\nII", helicopter.Title);
            Assert.Equal(200, helicopter.Distance);
            // The grade "B" resolves by letter to the weapons class with id 3, and to that same
            // instance.
            Assert.Same(storage.WeaponsClass[3], helicopter.Grade);
            Assert.Equal(2.5f, helicopter.Grade.DpsMax);
            Assert.Single(helicopter.Price);
            Assert.Equal(500, helicopter.Price[0].Data.Money);
            // The moneyType 2 matches the money type whose code is 2, even though its id is 1.
            Assert.Equal("Gems", helicopter.Price[0].Data.MoneyType.Title);
        }

        [Fact]
        public void SettingsFileSetsItsProperty()
        {
            var storage = new Storage();
            // Settings is a single object, not a map of ids.
            storage.AddFileText("settings", "{\"settings\": {\"id\": 1, \"pingDelay\": 30, \"reconnectTimeout\": 10.5, \"timezoneChangeCD\": 90}}");

            Assert.Equal(30f, storage.Settings.PingDelay);
            Assert.Equal(10.5f, storage.Settings.ReconnectTimeout);
            // The timezoneChangeCD value is read as seconds, so 90 becomes a 90-second TimeSpan.
            Assert.Equal(System.TimeSpan.FromSeconds(90), storage.Settings.TimezoneChangeCD);
        }

        [Fact]
        public void RepeatedIdReplacesAndUnknownFileIsIgnored()
        {
            var storage = new Storage();
            storage.AddFileText("helicopters", "{\"helicopters\": {\"a\": {\"id\": 7, \"title\": \"Old\"}}}");
            // Keys a and b differ but both rows have id 7, so the table is keyed by the id field
            // and the later row replaces the first.
            storage.AddFileText("helicopters", "{\"helicopters\": {\"b\": {\"id\": 7, \"title\": \"New\"}}}");
            // The name helicopter matches no known table, so nothing is added and Helicopters
            // keeps one row.
            storage.AddFileText("helicopter", "{\"helicopter\": {\"c\": {\"id\": 8, \"title\": \"Lost\"}}}");

            Assert.Single(storage.Helicopters);
            Assert.Equal("New", storage.Helicopters[7].Title);
        }

        [Fact]
        public void UnknownEnumStringFallsBackToNone()
        {
            var storage = new Storage();
            storage.AddFileText("bonuses", "{\"bonuses\": {\"1\": {\"id\": 1, \"type\": \"store\", \"behaviour\": \"sometimes\"}}}");

            Assert.Equal(Bonuses.TypeE.store, storage.Bonuses[1].Type);
            // The value sometimes matches no BehaviourE member, so the field falls back to None
            // while the known value store is kept.
            Assert.Equal(Bonuses.BehaviourE.None, storage.Bonuses[1].Behaviour);
        }

        // A weapon's lifesteal reads its skill's value at the weapon's upgrade level, as its other stats do.
        [Fact]
        public void WeaponLifestealStatReadsItsUpgradedValue()
        {
            var storage = new Storage();
            storage.AddFileText("skills", "{\"skills\": {\"1\": {\"id\": 1, \"code\": \"WEAPON_LIFESTEAL\"}}}");
            storage.AddFileText("items", "{\"items\": {\"11\": {\"id\": 11, \"title\": \"Rifle\", \"type\": {\"choice\": \"weapon\", \"kind\": \"rifle\"}," +
                                         " \"skills\": [{\"skill\": \"WEAPON_LIFESTEAL\", \"value\": 2, \"valueMax\": 8, \"levelMax\": 3}]}}}");
            var upgrades = new Dictionary<string, int> { { "WEAPON_LIFESTEAL", 2 } };
            // Upgrade levels are keyed by skill code, here WEAPON_LIFESTEAL at level 2.
            var weapon = new WeaponInfo(storage.Items[11], new WeaponInfo.WeaponData(new List<int>(), upgrades));

            // The expected 6 lies two thirds of the way from value 2 to valueMax 8, as level 2 is
            // two thirds of levelMax 3.
            Assert.Equal(6f, weapon.GetStatValue("WEAPON_LIFESTEAL"));
        }

        // Each grade evolves into the one that follows it in order; the last grade has none.
        [Fact]
        public void NextGradeIsTheFollowingOne()
        {
            // Clears subscriptions left by earlier tests so only the handler below answers the
            // storage request.
            CommandsStreams.ResetChans();
            var storage = new Storage();
            storage.AddFileText("weaponsClass", "{\"weaponsClass\": {\"1\": {\"id\": 1, \"letter\": \"C\", \"order\": 1}," +
                                                " \"2\": {\"id\": 2, \"letter\": \"B\", \"order\": 2}, \"3\": {\"id\": 3, \"letter\": \"A\", \"order\": 3}}}");
            // Answers the storage request with this storage, so the grade lookups below see these
            // three classes.
            CommandsStreams.Main.Subscribe<System.Action<Storage>>(global::Network.Server.EVENT_GET_STORAGE, answer => answer(storage));
            var rifle = new WeaponInfo(null);
            rifle.SetCurrentClass(storage.WeaponsClass[1]);

            Assert.Same(storage.WeaponsClass[2], rifle.GetNextClass());
            Assert.Same(storage.WeaponsClass[3], storage.WeaponsClass[2].GetNextClass());
            // Order 3 is the highest, so grade A has no next class.
            Assert.Null(storage.WeaponsClass[3].GetNextClass());
        }

        // A skill is upgraded through an item's skill when any of its skills lists it, not only the first; an item
        // without skills upgrades none.
        [Fact]
        public void SkillUpgradedThroughAnyOfTheItemsSkills()
        {
            var storage = new Storage();
            storage.AddFileText("skills", "{\"skills\": {\"1\": {\"id\": 1, \"code\": \"HP\"}, \"2\": {\"id\": 2, \"code\": \"LEVEL\"}}}");
            // HP appears only in the upgrades of the second skill, LEVEL, and nothing lists LEVEL
            // as an upgrade.
            storage.AddFileText("items", "{\"items\": {\"10\": {\"id\": 10, \"title\": \"Armor\", \"skills\": [{\"skill\": \"HP\", \"value\": 100}," +
                                         " {\"skill\": \"LEVEL\", \"levelMax\": 5, \"upgrades\": [{\"skill\": \"HP\", \"min\": 100, \"max\": 200}]}]}," +
                                         " \"1\": {\"id\": 1, \"title\": \"Psi\"}}}");

            Assert.True(storage.Items[10].IsSkillReceivedByUpgrade("HP"));
            Assert.False(storage.Items[10].IsSkillReceivedByUpgrade("LEVEL"));
            // Psi has no skills, so no skill is upgraded through it.
            Assert.False(storage.Items[1].IsSkillReceivedByUpgrade("HP"));
        }

        // A template's flags field is read from its data and taken over by the copy, as its other fields are.
        [Fact]
        public void GeneratedFlagsFieldIsReadAndCopied()
        {
            // A GUID-named temp directory keeps runs from sharing generator input or output.
            var dir = Path.Combine(Path.GetTempPath(), "generator-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "__settings__.txt"), "DefaultNamespace = ServerData");
            File.WriteAllText(Path.Combine(dir, "moneyTypes.txt"), "{\"template\": {\"id\": 1, \"label\": \"moneyTypes\", \"title\": \"Money\"}, \"params\": {\"1\": {\"id\": 1," +
                                                               " \"label\": \"access\", \"title\": \"Access\", \"datatype\": \"flags\", \"data\": {\"1\": \"read\", \"2\": \"write\"}}}}");
            var generator = new global::Assets.Scripts.ServerData.ServerDataGenerator();
            generator.ProcessDirectory(dir);
            // The generated file name capitalizes the template label, so moneyTypes becomes
            // MoneyTypes.cs.
            generator.Generate(Path.Combine(dir, "out"));

            var text = File.ReadAllText(Path.Combine(dir, "out", "MoneyTypes.cs"));
            Assert.Contains("this.Access = other.Access;", text);
            // A flags param becomes an enum named after its title plus E, read as an int that
            // defaults to 0.
            Assert.Contains("this.Access = (AccessE)JsonUtils.JsonGetIntAlways(\"access\", data, 0);", text);
            Directory.Delete(dir, true);
        }
    }
}
