using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.Tests.Network;
using GameServer;
using ServerSide;
using ServerSide.Commands;
using UI;
using UI.Screens.Chests;
using UI.Screens.PlayerProfile;
using UI.Screens.SpecialOffers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.UI
{
    public class BaseJobsTests
    {
        static T Field<T>(object target, string name, Type type = null)
        {
            return (T)(type ?? target.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        static T Shown<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        static int Money(string code)
        {
            return UserInfo.GetUserInfo().Money.Find(money => money.Code == code).Count.CurrentValue;
        }

        static int RifleExperience()
        {
            return UserInfo.GetUserInfo().AllWeapons.Find(weapon => weapon.Item.Id == 11).Data.WeaponExperience.CurrentValue;
        }

        static string[] Texts<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectOfType<T>().GetComponentsInChildren<Text>().Select(text => text.text).ToArray();
        }

        static float Music()
        {
            float volume;
            Field<UnityEngine.Audio.AudioMixer>(Shown<global::BaseScene.SoundManager>(), "_audioMixer").GetFloat("MusicVolume", out volume);
            return volume;
        }

        // From the start's Base screen, each step once its condition holds: a tap on the shown button of that name (of the top screen
        // before one on no screen),
        // "type <field> <text>" into that input field, or "tap <object>" on that scene object. `seen` gets each command sent, and
        // "<command> answered" once the server's answer reaches it.
        // A "drag <object> <dx> <dy>" step drags on that object, as the console's line.
        internal static void Taps(params KeyValuePair<Func<List<object>, bool>, string>[] steps)
        {
            TapsOn(null, steps);
        }

        // The same against the server's `data` (a copy that the test has changed).
        internal static void TapsOn(string data, params KeyValuePair<Func<List<object>, bool>, string>[] steps)
        {
            int step = 0;
            var seen = new List<object>();
            LocalFightStartTests.Run(storage => CommandsStreams.Main.Subscribe<GameCommandBase>("AuthServerBehaviour.sendCommand", command =>
            {
                seen.Add(command.CommandEvent);
                var answered = command.OnSuccess;
                command.OnSuccess = reply =>
                {
                    answered?.Invoke(reply);
                    seen.Add(command.CommandEvent + " answered");
                };
            }), new string[0], false, s =>
            {
                if (step == steps.Length || !steps[step].Key(s))
                {
                    return step == steps.Length;
                }
                string[] tap = steps[step].Value.Split(' ');
                if (tap[0] == "type")
                {
                    Assert.True(EngineLoop.Type(tap[1], tap[2]), steps[step].Value);
                    step++;
                }
                else if ((tap[0] == "tap" || tap[0] == "drag") && GameObject.Find(tap[1]) != null)
                {
                    step++;
                    Example.Program.Apply(steps[step - 1].Value);
                }
                else if (UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.name == steps[step].Value && b.isActiveAndEnabled && LocalFightStartTests.OnTop(b))
                    .OrderBy(b => !OnScreen(b))
                    .FirstOrDefault() is Button button)
                {
                    step++;
                    button.onClick.Invoke();
                }
                return false;
            }, seen, data);
        }

        // A copy of the server's data whose user has bought the premium (the bank's paid product, which no run starts with),
        // its daily bonus due.
        internal static string WithPremium()
        {
            string data = StandInServer.DataCopy();
            string user = Path.Combine(data, "user.json");
            File.WriteAllText(user, File.ReadAllText(user).Replace("\"uid\": 1,", "\"uid\": 1, \"premium\": {\"timeEnd\": 2000000000, \"dailyBonusUpdate\": 0},"));
            return data;
        }

        static bool OnScreen(Component button)
        {
            for (Transform part = button.transform; part != null; part = part.parent)
            {
                if (part.GetComponents<MonoBehaviour>().Any(script => script.GetType().IsDefined(typeof(global::UI.Screens.UiScreen), false)))
                {
                    return true;
                }
            }
            return false;
        }

        internal static KeyValuePair<Func<List<object>, bool>, string> When(Func<List<object>, bool> ready, string tap)
        {
            return new KeyValuePair<Func<List<object>, bool>, string>(ready, tap);
        }

        // Once the story that the Base's load starts (its dialog) has finished.
        internal static KeyValuePair<Func<List<object>, bool>, string> First(string tap)
        {
            return When(seen => UIManager.GetTopScreen() == ScreenType.Base && UserInfo.GetUserInfo().Tutorials.ContainsKey("Base"), tap);
        }

        internal static KeyValuePair<Func<List<object>, bool>, string> OnTop(ScreenType screen, string tap)
        {
            return When(seen => UIManager.GetTopScreen() == screen, tap);
        }

        static Func<List<object>, bool> Sent(string command)
        {
            return seen => seen.Contains(command);
        }

        // The screens' parts: the lab studies its technology (its price's icon shows the data's 100) and speeds it up; the production speeds up its slot and queues
        // the item selected in its list; the rifle upgrades its damage several levels at once, buys the experience its bonus
        // lacks (weaponExpBuy: the rifle's experience grows) and takes the bonus; the profile's avatar is set; the settings' tab changes the
        // push notifications (a row shows its title) and the time zone (its popup shows its header); the coop store's row (the grenade launcher, of which the user has 3) is bought,
        // and once more short of money; the polygon's first slot takes the base's unit. After the server's reset the base
        // defence test fights that unit's wave (a local fight after a restart), and the user has all that as set (the day's
        // time zone change among it).
        [Fact]
        public void ScreensPartsSendTheirCommands()
        {
            int reset = 0;
            int experience = -1;
            string header = null;
            string price = null;
            string time = null;
            string[] rows = null;
            Taps(
                First("LabButton"),
                When(seen => true, "Technologies"),
                OnTop(ScreenType.Laboratory, "TechnologyInList"),
                When(seen => UIManager.GetTopScreen() == ScreenType.TechnologyInfo
                    && (price = Shown<global::UI.Screens.TechnologiesList.TechnologyInfoScreen>().PriceResources[0].Count.text) != null
                    && (time = Field<Text[]>(Shown<global::UI.Screens.TechnologiesList.TechnologyInfoScreen>(), "_timers")[0].text) != null, "Learn"),
                When(Sent("studyTechnology"), "Technologies"),
                OnTop(ScreenType.TechnologyInfo, "LearningBoost"),
                OnTop(ScreenType.TechnologyReady, "CloseButton"),
                OnTop(ScreenType.Base, "ProductionButton"),
                When(seen => true, "Production"),
                OnTop(ScreenType.WeaponProduction, "ProductionAccelerate"),
                When(seen => UserInfo.GetUserInfo().ProductionInfo.GetCurrentSlotInProduction() == null, "Cell0"),
                When(Sent("productionAdd"), "CloseButton"),
                OnTop(ScreenType.Base, "WeaponUpgrade"),
                OnTop(ScreenType.WeaponUpgradeSelect, "Rifle"),
                OnTop(ScreenType.WeaponUpgrade, "MultiUpgrade"),
                When(Sent("itemSkillUpgrade"), "Bonus"),
                When(seen => UIManager.GetTopScreen() == ScreenType.ExchangeWeaponExperience && (experience = RifleExperience()) >= 0, "BuyWeaponExperience"),
                When(seen => seen.Contains("weaponExpBuy") && RifleExperience() > experience, "Bonus"),
                When(Sent("weaponBonusSet"), "CloseButton"),
                OnTop(ScreenType.WeaponUpgrade, "CloseButton"),
                OnTop(ScreenType.WeaponUpgradeSelect, "CloseButton"),
                OnTop(ScreenType.Base, "ProfileButton"),
                When(seen => true, "ShowAvatarsPopup"),
                OnTop(ScreenType.PlayerAvatars, "PlayerAvatar"),
                When(Sent("setAvatar"), "CloseButton"),
                OnTop(ScreenType.PlayerProfile, "CloseButton"),
                OnTop(ScreenType.Base, "SettingsButton"),
                OnTop(ScreenType.Settings, "Tab2"),
                When(seen => true, "EnableOrDisableAllNotifications"),
                When(seen => seen.Contains("setPushDisableSettings") && (rows = UnityEngine.Object.FindObjectsOfType<global::UI.LocalNotifications.NotificationItem>()
                    .Select(row => Field<Text>(row, "_notificationTitle").text).ToArray()) != null, "NotificationItem"),
                When(Sent("showPushNotification answered"), "ChangeTime"),
                When(seen => UIManager.GetTopScreen() == ScreenType.OkCancelPopup && Field<Action>(Shown<global::UI.Screens.OkCancelPopup>(), "_handler") != null
                    && (header = Field<Text[]>(Shown<global::UI.Screens.OkCancelPopup>(), "_titleLabels")[0].text) != null, "Ok"),
                When(Sent("changeTimezone answered"), "CloseButton"),
                OnTop(ScreenType.Base, "CoopStoreButton"),
                When(seen => true, "Buy"),
                When(seen => UserInfo.GetUserInfo().Items.Find(item => item.Id == 22 && item.Count.CurrentValue > 3) != null, "UpdateStore"),
                When(Sent("storeUpdate"), "Buy"),
                OnTop(ScreenType.NotEnoughResources, "CloseButton"),
                OnTop(ScreenType.CoopStore, "CloseButton"),
                OnTop(ScreenType.Base, "PolygonButton"),
                When(seen => true, "tap PlatzSlot1"),
                OnTop(ScreenType.PlatzSlotUnit, "Second"),
                When(Sent("setBaseSlot"), "CloseButton"),
                When(seen =>
                {
                    if (reset == 0)
                    {
                        reset = seen.Count;
                        SocketEndpoint.Push(new Dictionary<string, object> { {"ec", "reset"} });
                    }
                    return seen.IndexOf("Loading", reset) > reset && UIManager.GetTopScreen() == ScreenType.Base;
                }, "PolygonButton"),
                When(seen => true, "HolographicTable"),
                When(seen => true, "BaseDefenceTest"),
                When(seen => UnityEngine.Object.FindObjectOfType<global::Network.Server>()?.Games.Count > 0
                    && UnityEngine.Object.FindObjectOfType<global::Network.Server>().Games[0].Players.TrueForAll(player => player.CurrentUnit != null), "KillAllBots"),
                When(seen => seen.LastIndexOf("Base") > seen.IndexOf("CoreGameplay") && UIManager.GetTopScreen() == ScreenType.Base, "SettingsButton"));
            Assert.Contains(global::ServerData.Storage.GetStorage().BaseDefenseSettings.FightId.Fight.Data.Waves[0].Bots, bot => bot.NotBlockWave);
            var user = UserInfo.GetUserInfo();
            Assert.True(user.AllWeapons.Find(weapon => weapon.Item.Id == 11).Data.WeaponBonusStatuses.GetWeaponBonusStatus(1).CurrentValue);
            Assert.Equal(UserInfo.Technology.StateE.Learned, user.Technologies.Find(technology => technology.Id == 1).State.CurrentValue);
            Assert.Equal(1, user.Base.Slots[0].UnitId);
            Assert.Contains(user.UserNotificationSettings.NotificationsStates.Values, state => !state.CurrentValue);
            Assert.True(user.TimeZoneTimeChange.CurrentValue > 0);
            Assert.Contains("Production complete", rows);
            Assert.Equal("Time zone", header);
            Assert.Equal("100", price);
            Assert.Equal("00:01:00", time);
            Assert.True(RifleExperience() > experience);
        }

        // The settings' push tab opens the quiet hours with the kept hours (the data's 24 to 0, both 0 on the wheels); a drag
        // turns the right wheel (their start) three rows back, and Save sends the hours.
        [Fact]
        public void QuietHoursSaveSendsTheHours()
        {
            Func<string, int?> hour = wheel => GameObject.Find(wheel)?.GetComponent<global::UI.LocalNotifications.TimeScroll>().CenterItem?.Hour;
            Taps(
                First("SettingsButton"),
                OnTop(ScreenType.Settings, "OpenNotificationTimeSettings"),
                When(seen => hour("_leftScroll") == 0 && hour("_rightScroll") == 0, "drag _rightScroll 0 -300"),
                When(seen => hour("_rightScroll") == 21, "Save"),
                When(Sent("setPushDisableSettings answered"), "CloseButton"));
            var settings = UserInfo.GetUserInfo().UserNotificationSettings;
            Assert.Equal(new[] { 21, 0 }, new[] { settings.DisableFromHour, settings.DisableToHour });
        }

        // A league row shows its player's rating and name; its profile button asks the server for its player (getUserInfo)
        // and opens their profile.
        [Fact]
        public void LeagueRowOpensAnotherPlayersProfile()
        {
            string[] row = null;
            Taps(
                First("LeagueButton"),
                When(seen => Shown<global::UI.Screens.LeagueScreen.LeagueUserRow>() != null && (row = Texts<global::UI.Screens.LeagueScreen.LeagueUserRow>()).Length > 0, "_button"),
                When(seen => seen.Contains("getUserInfo answered") && UIManager.GetTopScreen() == ScreenType.AnotherPlayerProfile, "CloseButton"));
            Assert.Equal(new[] { UserInfo.GetUserInfo().Rating.CurrentValue.ToString(), "Player" }, row);
        }

        // The Base screen's HUD: the premium's daily gems button (of a user who has bought the premium) takes the bonus
        // (premiumDailyBonusGet, the next one tomorrow); the debug console's GiveAllOffers makes the data's offers active, and
        // the first one's button (the armor's) opens its screen, whose ability and kit open their popups (the ability's title
        // and text, the kit's title and a row for each of its items); the profile's info tab shows the level's recommended
        // DPS and health and edits the name (the popup opens
        // with the length hint that fits the name, and the hint follows the typing: a short name with a symbol changes it
        // and sets ShortNickname): one another player holds is refused with the client's notice, another one (setName) the tab
        // shows; the settings' promo button opens the promo popup, where a wrong code is refused with the client's error, a
        // listed one gives its bonus and the rewards screen, and the same code again shows the client's "used" message.
        [Fact]
        public void HudOffersNameAndPromoCodes()
        {
            string refused = null;
            string used = null;
            string taken = null;
            string hint = null;
            string[] ability = null;
            string[] kit = null;
            string[] recommended = null;
            int money = 0;
            Func<Text> label = () => Field<Text>(Shown<SetUsernamePopup>(), "_hintLabel");
            Func<bool> promoReady = () => Shown<PromoPopupScreen>() != null
                && Field<InputField[]>(Shown<PromoPopupScreen>(), "_promoParts")[0].onValidateInput != null;
            string data = WithPremium();
            try
            {
                TapsOn(data,
                    First("SpecialOfferWidget(Clone)"),
                    When(seen => UserInfo.GetUserInfo().PremiumInfo.DailyBonusUpdate.CurrentValue > global::ServerSide.UserInfoComponents.TimeManager.Get().Now, "GetResourcePopup"),
                    When(seen => true, "GiveAllOffers"),
                    When(seen => UnityEngine.Object.FindObjectsOfType<global::UI.Screens.SpecialOffers.SpecialOfferWidget>().Length == 2, "SpecialOfferWidget(Clone)"),
                    OnTop(ScreenType.ArmorOfferScreen, "Ability"),
                    When(seen => UIManager.GetTopScreen() == ScreenType.ItemAbility && (ability = Texts<ItemAbilityScreen>()) != null, "CloseButton"),
                    OnTop(ScreenType.ArmorOfferScreen, "Kit"),
                    When(seen => UIManager.GetTopScreen() == ScreenType.ItemKit && (kit = Texts<ItemKitScreen>()) != null, "CloseButton"),
                    OnTop(ScreenType.ArmorOfferScreen, "CloseButton"),
                    OnTop(ScreenType.Base, "ProfileButton"),
                    When(seen => (recommended = new[] { "_dps", "_health" }.Select(row => Field<Text>(Field<PlayerProfileValue>(Shown<PlayerProfileTab>(), row),
                        "_recommendValue").text).ToArray()) != null, "ShowEditNamePopup"),
                    When(seen => (hint = Shown<SetUsernamePopup>() != null ? label().text : null) != null, "type _inputField a!"),
                    When(seen => label().text != hint && Shown<SetUsernamePopup>().GetComponent<Animator>().GetBool("ShortNickname"), "type _inputField Rival"),
                    When(seen => true, "Confirm"),
                    When(seen => (taken = Shown<global::UI.Screens.FightPrepare.Coop.Notification>() != null
                        ? Field<Text>(Shown<global::UI.Screens.FightPrepare.Coop.Notification>(), "_text").text : null) != null, "CloseButton"),
                    OnTop(ScreenType.PopupSetUsername, "type _inputField Neo"),
                    When(seen => true, "Confirm"),
                    When(seen => Field<Text>(Shown<PlayerProfileTab>(), "_name").text == "Neo", "CloseButton"),
                    OnTop(ScreenType.Base, "SettingsButton"),
                    When(seen => true, "PromoButton"),
                    When(seen => promoReady(), "type PromoPart0 WRON"),
                    When(seen => true, "type PromoPart1 GCOD"),
                    When(seen => true, "type PromoPart2 E123"),
                    When(seen => true, "ApplyButtonClicked"),
                    When(seen => (refused = Field<Text>(Shown<PromoPopupScreen>(), "_errorText").text) != "", "type PromoPart0 ABCD"),
                    When(seen => (money = Money("1")) > 0, "type PromoPart1 EFGH"),
                    When(seen => true, "type PromoPart2 IJKL"),
                    When(seen => true, "ApplyButtonClicked"),
                    When(seen => seen.Contains(ScreenType.PromoRewards), "CloseButton"),
                    OnTop(ScreenType.Settings, "PromoButton"),
                    When(seen => promoReady(), "type PromoPart0 ABCD"),
                    When(seen => true, "type PromoPart1 EFGH"),
                    When(seen => true, "type PromoPart2 IJKL"),
                    When(seen => true, "ApplyButtonClicked"),
                    When(seen => (used = Field<Text>(Shown<PromoPopupScreen>(), "_errorText").text) != "" && used != refused, "CloseButton"));
                Assert.Equal(new[] { "Shield", "Takes the first hit" }, ability);
                Assert.Equal(new[] { "Armor kit", "Heavy armor", "Rifle" }, kit);
                Assert.Equal(new[] { "53", "200" }, recommended);
                Assert.Equal("From 3 to 16 characters", hint);
                Assert.False(string.IsNullOrEmpty(refused));
                Assert.Equal("This name is already taken", taken);
                Assert.Equal("The code was already used", used);
                Assert.Equal("Neo", UserInfo.GetUserInfo().Name.CurrentValue);
                Assert.Equal(money + 100, Money("1"));
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        // The rooms: the HQ movie plays with the music off and ends, the music back on (0 dB); the chest drone's chest opens
        // (chestEvent) and is bought again on its screen (chestBuy), whose list shows the rewards (the drone then offers
        // the bank).
        [Fact]
        public void HqMovieAndChest()
        {
            float silenced = 0f;
            float music = 0f;
            float money = 0;
            string remains = null;
            Taps(
                First("HqButton"),
                When(seen =>
                {
                    bool playing = UIManager.GetOpenedScreens().Contains(ScreenType.HQMovie);
                    silenced = playing ? Math.Min(silenced, Music()) : silenced;
                    return seen.Contains(ScreenType.HQMovie) && !playing && (music = Music()) > silenced;
                }, "CenterButton"),
                When(seen => true, "ChestDrone"),
                When(seen => Shown<ChestScreen>() != null && Field<object>(Shown<ChestScreen>(), "_rewards") != null && (money = Money("2")) > 0
                    && (remains = Field<Text[]>(Shown<ChestScreen>(), "_remainsTimeTexts")[0].text) != "", "BuyChest"),
                When(seen => Money("2") < money && Shown<ChestScreen>().VisibleItemsTransform.Any(), "CloseButton"),
                OnTop(ScreenType.Bank, "CloseButton"));
            Assert.Equal(-80f, silenced);
            Assert.Equal(0f, music);
            Assert.StartsWith("03:5", remains);
        }

        // A stash whose reward holds no money (an item only): a second tap on its globe point opens its drone screen, whose
        // idle drone, tapped, shows its delivery (its flight time) without an exception.
        [Fact]
        public void StashWithoutMoneyOpensItsDroneScreen()
        {
            string data = StandInServer.DataCopy();
            string user = Path.Combine(data, "user.json");
            File.WriteAllText(user, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(user),
                "\"reward\": \\{\\s*\"1\": \\{[^}]*\\},\\s*\"2\": \\{[^}]*\\}\\s*\\}", "\"reward\": {\"1\": {\"choice\": \"item\", \"id\": 22, \"count\": 1}}"));
            int shown = 0;
            try
            {
                LocalFightStartTests.Run(storage => { }, new[] { "GlobeButton", "press GlobeTouch", "tap Stash", "tap Stash", "Drone" }, false,
                    seen => seen.Contains(ScreenType.StashScreen) && UIManager.GetTopScreen() == ScreenType.StashScreen
                        && Field<Text>(Shown<global::UI.Screens.Mine.Drones.DroneDeliveryInformation>(), "_stashFlightTime").text != "" && ++shown >= 20, new List<object>(), data);
                Assert.Empty(UserInfo.GetUserInfo().Stashes.Points.Find(stash => stash.GlobePointId == 7).Rewards.Items.OfType<global::ServerSide.Responces.BonusMoneyInfo>());
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        // The globe's built mine (1000 held, 100 mined, within its capacity skill) shows its round bar's fill as a share of
        // its capacity from the frame its point comes on the globe, at Base's load.
        [Fact]
        public void GlobeMineBarShowsItsShareOfTheCapacity()
        {
            float? fullness = null;
            LocalFightStartTests.Run(storage => { }, new string[0], false, seen =>
            {
                var mine = Shown<global::UI.Screens.BaseMission.GlobeMinePoint>();
                fullness = fullness ?? (mine == null ? (float?)null : Field<MeshRenderer>(mine, "_roundBar").material.GetFloat("_BarFullness"));
                return fullness != null;
            }, new List<object>());
            Assert.InRange(fullness.Value, 0f, 1f);
        }
    }
}
