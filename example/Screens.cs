// The engine's part of the screens that the scenes' screen settings list: each class marked [UiScreen] as a blank
// placeholder prefab with the parts its code reads, and a button for each handler its prefab's buttons call,
// registered in the UIManager of the scene that opens it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UI;
using UI.LocalNotifications;
using UI.Screens;
using UI.Screens.AnotherPlayerProfile;
using UI.Screens.Bank;
using UI.Screens.BaseDefence;
using UI.Screens.Chests;
using UI.Screens.Common;
using UI.Screens.CompanionsProfile;
using UI.Screens.Dialog;
using UI.Screens.Helicopters;
using UI.Screens.KnowledgeDatabase;
using UI.Screens.Mail;
using UI.Screens.Mine;
using UI.Screens.Mine.Drones;
using UI.Screens.MissionRewards;
using UI.Screens.PlayerProfile;
using UI.Screens.PsiCapsule;
using UI.Screens.Quests;
using UI.Screens.Settings;
using UI.Screens.SpecialOffers;
using UI.Screens.Tasks;
using UI.Screens.TechnologiesList;
using UI.Screens.WeaponProduction;
using UI.Screens.WeaponUpgrade;
using UIExtension.Controllers;
using UIExtension.Mono;
using UnityEngine;
using UnityEngine.UI;
using League = UI.Screens.LeagueScreen.LeagueScreen;

namespace Example
{
    internal static class Screens
    {
        // The screens only the fight opens (CoreGameplay); Base opens the rest.
        private static readonly ScreenType[] FightOnly =
        {
            ScreenType.GameOver, ScreenType.ResultPvp, ScreenType.Resurrect, ScreenType.SurrenderPopup, ScreenType.IntroMovie,
            ScreenType.MissionRewardPveNew, ScreenType.BaseDefenceRewards, ScreenType.MissionDefeat, ScreenType.CoopVictory,
            ScreenType.FightReconnectScreen, ScreenType.CutScenePanel, ScreenType.DuelResult
        };

        // The screens both open: a terror assault's rewards (in Base), the popups and the player's profile that a fight's
        // reward screens open and the debug console's (its blur and enemies screens).
        private static readonly ScreenType[] AlsoInFight =
        {
            ScreenType.TerrorRewardsPve, ScreenType.ResourceInfoPopup, ScreenType.TechnologyInfoPopup, ScreenType.HelicopterInfoPopup,
            ScreenType.ItemInfoPopup, ScreenType.WeaponInfoPopup, ScreenType.ArmorInfoPopup, ScreenType.CompanionInfoPopup,
            ScreenType.QuestItemInfoPopup, ScreenType.ContrabandInformation, ScreenType.NewLeague, ScreenType.PvpDailyRewards,
            ScreenType.PvpChallengeReward, ScreenType.GetResourcePopup, ScreenType.ScienceProgressPopup, ScreenType.OkWindowPopup,
            ScreenType.BlurScreen, ScreenType.EnemiesInformation, ScreenType.AnotherPlayerProfile
        };

        // Where two classes claim one type, the one that takes the context the type's openers pass: the item offers'
        // view takes an offer or a recipe's item (Item.cs opens the armor offer with no offer), the drone reward
        // point screen a stash's globe point as it takes a failed terror's, and the permissions popup its actions.
        private static readonly Dictionary<ScreenType, Type> Chosen = new Dictionary<ScreenType, Type>
        {
            { ScreenType.WeaponOfferScreen, typeof(ItemOfferView) },
            { ScreenType.ArmorOfferScreen, typeof(ItemOfferView) },
            { ScreenType.CompanionOfferScreen, typeof(ItemOfferView) },
            { ScreenType.StashScreen, typeof(DroneRewardPointScreen) },
            { ScreenType.ApplicationPermissions, typeof(ApplicationPermissionsPopup) }
        };

        // The row class that each list's row prefab holds (the list reads it from each copy of its row).
        private static readonly Dictionary<Type, Type> Rows = new Dictionary<Type, Type>
        {
            { typeof(ChestScreen), typeof(PopupItemView) },
            { typeof(CompanionUpgradeVirtualList), typeof(CompanionItemInList) },
            { typeof(PlayerProfileList), typeof(ProfileScreenListItem) },
            { typeof(SpecialOffersScreen), typeof(SpecialOfferListItem) },
            { typeof(BaseDefenceHistoryScreen), typeof(BaseDefenceHistoryScreenItem) },
            { typeof(CraftScreen), typeof(CraftRow) },
            { typeof(PsiCapsuleScreen), typeof(PsiCapsuleItem) },
            { typeof(MailScreen), typeof(MailListItem) },
            { typeof(TechnologiesScreen), typeof(TechnologyInList) },
            { typeof(WeaponUpgradeSelectScreen), typeof(WeaponSelectItem) }
        };

        // The row class that each container's row prefab holds, by the container's field (its holder's class and name).
        private static readonly Dictionary<string, Type> ContainerRows = new Dictionary<string, Type>
        {
            { "BankScreen._commonOffersContainer", typeof(ResourceOffer) },
            { "BankScreen._oneTimeOffersContainer", typeof(ResourceOffer) },
            { "DroneSelection._container", typeof(DroneItem) },
            { "MailScreen._bonusesContainer", typeof(RewardSlotView) },
            { "MailPopup._bonusesContainer", typeof(RewardSlotView) },
            { "GetResourcePopup._itemsContainer", typeof(GetResourceItem) },
            { "KnowledgeDatabaseView._directoriesContainerManager", typeof(KnowledgeDatabaseDirectoryView) },
            { "KnowledgeDatabaseDirectoryView._itemsContainerManager", typeof(KnowledgeDatabaseItemView) },
            { "TechnologyInfoScreen._profitsContainer", typeof(TechnologyBenefit) },
            { "TechnologyReadyView._profitsContainer", typeof(TechnologyBenefit) },
            { "DialogScreen._phrasesContainer", typeof(DialogTextItemView) },
            { "QuestPanel._rowsContainer", typeof(QuestPanelRow) },
            { "TaskListItem._players", typeof(TaskInfoUserRow) },
            { "PsiCapsuleScreen._fractionsButtons", typeof(FractionTabButton) },
            { "PsiCapsuleUnitScreen._resourses", typeof(ResourceItem) },
            { "HelicoptersScreen._priceContainer", typeof(ResourceItem) },
            { "DroneUpgradeScreen._priceContainer", typeof(ResourceItem) },
            { "AirDefenceScreen._priceContainer", typeof(ResourceItem) },
            { "UpgradeItemWidget._priceContainer", typeof(ResourceItem) },
            { "WeaponUpgradeButton._priceContainer", typeof(ResourceItem) },
            { "WeaponProductionScreen._costContainer", typeof(ResourceItem) },
            { "WeaponProductionScreen._totalCostContainer", typeof(ResourceItem) },
            { "EventChestScreen._eventGemsOfferContainer", typeof(EventGemsOffer) },
            { "EventChestScreen._eventFreeChestOfferContainer", typeof(EventAdditionalFreeChestOffer) },
            { "BankScreen._socialOffersContainer", typeof(SocialNetworkOffer) }
        };

        // The rows that a prefab holds in a list of its parts, by the list's holder's class and field: how many (a price's
        // icons, a new league's benefits, PvP's and terror's, the science's coming technologies, the recommended games).
        private static readonly Dictionary<string, int> FixedRows = new Dictionary<string, int>
        {
            { "TechnologyInfoScreen.UndiscountedPriceResources", 3 },
            { "TechnologyInfoScreen.PriceResources", 3 },
            { "ResourcePriceItemsController._resourcePriceItems", 3 },
            { "NewLeagueScreen._benefits", 2 },
            { "ScienceProgressInfo._items", 3 },
            { "TechWorkScreen._recommendedGames", 2 }
        };

        // The rows' templates that their pools copy, by the template's holder's class and field: hidden, as the scene holds
        // them, so only the rows taken show.
        private static readonly HashSet<string> Templates = new HashSet<string>
        {
            "MissionInfo._rewardItem", "MissionInfo._completedItem", "MissionInfo._uncompletedItem", "EnemyBaseScreen._rewardItem",
            "DroneRewardPointScreen._bonusView", "DailyQuestsScreen._questPanelRowPrefab", "NewLevelScreen._technologyBenefitItem",
            "PromoRewardsScreen._bonusView", "PvpDailyRewardsPopup._rewardItem", "PlayerProfileTab._consumableItem", "BaseDefenceBarrack._barrackUnit",
            "PopupItemsController._itemPrefab", "ResourcesContainer._resourceItem", "SplitText._textTemplate", "UpgradeProgress._progressCell", "EnemiesList._enemyItem"
        };

        // Each empty list of FixedRows under the object gets its rows, blank children of its holder with their parts (a
        // recommended game's row its slot, from 1, and its button, which opens the game, named after the game's title).
        internal static void Rowed(GameObject root)
        {
            foreach (MonoBehaviour part in root.GetComponentsInChildren<MonoBehaviour>(true).ToList())
            {
                foreach (FieldInfo field in Serialized(part.GetType()).Where(field => FixedRows.ContainsKey(field.DeclaringType.Name + "." + field.Name)
                    && ((System.Collections.IList)field.GetValue(part) ?? new object[0]).Count == 0))
                {
                    int count = FixedRows[field.DeclaringType.Name + "." + field.Name];
                    Type row = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
                    var rows = field.FieldType.IsArray ? Array.CreateInstance(row, count) : (System.Collections.IList)Activator.CreateInstance(field.FieldType);
                    for (int index = 0; index < count; index++)
                    {
                        GameObject item = StartObjects.Child(part.gameObject, field.Name + index, typeof(RectTransform), typeof(Animator));
                        Component rowPart = FightScene.Add(item, row);
                        FightPrepare.Filled(item);
                        if (rowPart is RecommendedGameItem)
                        {
                            ((RecommendedGameItem)rowPart).Slot = index + 1;
                            GameObject open = StartObjects.Child(item, "OpenGame", typeof(ButtonName));
                            open.GetComponent<ButtonName>().Row = Field<Text>(rowPart, "_title").transform;
                            Clicked(open, rowPart, "OpenGame");
                        }
                        if (field.FieldType.IsArray)
                        {
                            rows[index] = rowPart;
                        }
                        else
                        {
                            rows.Add(rowPart);
                        }
                    }
                    field.SetValue(part, rows);
                }
            }
        }

        // The rest that the generic fill can't give, by the screen's or part's class: a row prefab's own parts, a list
        // that must not be empty and the components its code reads beside its parts.
        private static readonly Dictionary<Type, Action<Component>> HandSet = new Dictionary<Type, Action<Component>>
        {
            // The enemies panel's rows, which a tap selects.
            { typeof(global::UI.Screens.FightPrepare.EnemyContainer), panel => StartObjects.Set(Field<object>(panel, "_enemiesList"), "_isItemsSelectable", true) },
            {
                // One tab, the user's league, its rows the league's users.
                typeof(League), screen =>
                {
                    var list = (VirtualList)screen;
                    Field<League.SelfInfo>(screen, "_selfInfo").DigitImages = Enumerable.Range(0, 3)
                        .Select(digit => StartObjects.Child(screen.gameObject, "SelfDigit" + digit, typeof(Image)).GetComponent<Image>()).ToList();
                    StartObjects.Set(screen, "_leagueDigitSettings", LeagueDigits());
                    FightScene.Add(screen.gameObject, typeof(ListItemsMovement));
                    FightScene.Add(list.ScrollRect.gameObject, typeof(ScrollRectSnap));
                    // The tabs, each a button that passes itself (MyLeagueTab, BestLeagueTab, AllLeaguesTab): the user's league and
                    // the best players, their rows the users, and all leagues, their rows the data's leagues.
                    StartObjects.Set(screen, "_tabs", new[] { League.TabType.MyLeague, League.TabType.BestLeague, League.TabType.AllLeagues }.Select((tab, index) =>
                    {
                        GameObject button = StartObjects.Child(screen.gameObject, tab + "Tab", typeof(Animator));
                        Clicked(button, screen, "OnTabButtonClick").Argument = button;
                        return new League.TabInfo
                        {
                            Button = button, AnimatorValue = index, ShowSelfPosition = tab != League.TabType.AllLeagues, TabType = tab,
                            ItemPrefab = Prefab(tab == League.TabType.AllLeagues ? typeof(global::UI.Screens.LeagueScreen.LeagueStorageRow) : typeof(global::UI.Screens.LeagueScreen.LeagueUserRow))
                        };
                    }).ToList());
                }
            },
            {
                // A user's row: a view for each place (the first three's own, the others' with the place's digits), each with
                // the player's avatar, rating, name and flag.
                typeof(global::UI.Screens.LeagueScreen.LeagueUserRow), row =>
                {
                    var places = Enum.GetValues(typeof(global::UI.Screens.LeagueScreen.LeagueUserRow.Place)).Cast<global::UI.Screens.LeagueScreen.LeagueUserRow.Place>()
                        .Select(place => new global::UI.Screens.LeagueScreen.LeagueUserRow.PlaceSetting
                            { Place = place, View = StartObjects.Child(row.gameObject, place + "Place", typeof(RectTransform), typeof(Animator)) }).ToList();
                    StartObjects.Set(row, "_placeSettings", places);
                    foreach (string views in new[] { "_avatars", "_ratingTexts", "_names", "_flags" })
                    {
                        Type kind = views == "_avatars" || views == "_flags" ? typeof(Image) : typeof(Text);
                        var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(kind));
                        places.ForEach(place => list.Add(StartObjects.Child(place.View, views.Substring(1), typeof(RectTransform), kind).GetComponent(kind)));
                        StartObjects.Set(row, views, list);
                    }
                    StartObjects.Set(row, "_placeDigits", Enumerable.Range(0, 3)
                        .Select(digit => StartObjects.Child(places.Last().View, "PlaceDigit" + digit, typeof(RectTransform), typeof(Image)).GetComponent<Image>()).ToList());
                    StartObjects.Set(row, "_leagueDigitSettings", LeagueDigits());
                }
            },
            {
                // One tab, all weapons.
                typeof(WeaponUpgradeSelectScreen), screen => StartObjects.Set(screen, "_tabs", new[]
                {
                    new WeaponUpgradeSelectScreen.Tab { TabButtonAnimator = StartObjects.Child(screen.gameObject, "AllTab", typeof(Animator)).GetComponent<Animator>() }
                })
            },
            {
                // The production list's rows of three cells (each a button), the selected item's info, and one tab, all items.
                typeof(WeaponProductionScreen), screen =>
                {
                    FightScene.Add(screen.gameObject, typeof(ProductionItemInfo));
                    StartObjects.Set(screen, "_tabs", new[] { new WeaponProductionScreen.Tab
                        { Button = (ProductionTabButtonView)FightScene.Add(StartObjects.Child(screen.gameObject, "AllTab"), typeof(ProductionTabButtonView)) } });
                    var list = (VirtualList)FightScene.Add(screen.gameObject, typeof(WeaponProductionVirtualList));
                    list.ScrollRect = StartObjects.Child(screen.gameObject, "ProductionScroll", typeof(RectTransform)).GetComponent<RectTransform>();
                    var row = StartObjects.Prefab("ProductionRow", typeof(RectTransform));
                    for (int cell = 0; cell < 3; cell++)
                    {
                        GameObject item = StartObjects.Child(row, "Cell" + cell);
                        Component part = FightScene.Add(item, typeof(ProductionItemInList));
                        FillPlain(item, part, 4);
                        Clicked(item, part, "OnClick");
                    }
                    list.Item = Completed(row);
                }
            },
            {
                // The letterbox's two strips.
                typeof(CutScenePanel), screen => StartObjects.Set(screen, "_strips", new[] { "TopStrip", "BottomStrip" }
                    .Select(strip => StartObjects.Child(screen.gameObject, strip, typeof(RectTransform)).GetComponent<RectTransform>()).ToArray())
            },
            {
                // Another player's main page and armor page (the main page's row and blank icon for each weapon kind
                // whose share it shows).
                typeof(AnotherPlayerProfileView), screen =>
                {
                    var main = (PageView)FightScene.Add(StartObjects.Child(screen.gameObject, "MainPage"), typeof(AnotherPlayerProfileMainPageView));
                    var armor = (PageView)FightScene.Add(StartObjects.Child(screen.gameObject, "ArmorPage"), typeof(AnotherPlayerProfileArmorPageView));
                    typeof(PageView).GetField("_pageType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(armor, PageType.Other);
                    StartObjects.Set(screen, "_pageViews", new List<PageView> { main, armor });
                    var kinds = new[] { ServerData.WeaponKinds.submachine_gun, ServerData.WeaponKinds.shot_gun, ServerData.WeaponKinds.machine_gun, ServerData.WeaponKinds.sniper_rifle };
                    var stats = Field<object>(main, "_weaponsStats");
                    var views = Field<System.Collections.IList>(stats, "_weaponStatsViews");
                    foreach (var kind in kinds)
                    {
                        var view = Activator.CreateInstance(views.GetType().GetGenericArguments()[0], true);
                        StartObjects.Deserialized(view, 2);
                        StartObjects.Set(view, "_weaponKind", kind);
                        views.Add(view);
                    }
                    var icons = (GamePlay.WeaponIcons)Asset(typeof(GamePlay.WeaponIcons));
                    icons.Icons = kinds.Select(kind => new GamePlay.WeaponIcons.WeaponIcon { Type = kind, Fill = BlankSprite() }).ToArray();
                    StartObjects.Set(stats, "_weaponIcons", icons);
                }
            },
            {
                // The step's and discount's localized labels.
                typeof(MultiUpgradeButton), button =>
                {
                    FightScene.Add(Field<Component>(button, "_stepText").gameObject, typeof(SetPhrase));
                    FightScene.Add(Field<Component>(button, "_discountText").gameObject, typeof(SetPhrase));
                }
            },
            {
                // The movie's player; the opening clip starts the movie, the clip after the titles readies the screen's
                // removal.
                typeof(IntroMovieScreen), screen =>
                {
                    StartObjects.Child(screen.gameObject, "Player", typeof(MediaPlayerCtrl));
                    ClipEvent.Add(screen, null, "PlayVideo");
                    ClipEvent.Add(screen, "Go2Scene", "OnIntroReadyForRemoving");
                }
            },
            {
                // The reward's fade-out, inactive as the scene holds it (a terror's rewards turn it off); the science bar, whose
                // count the clip of the second page (ShowNext) starts.
                typeof(TerrorRewardsScreen), screen =>
                {
                    ((Behaviour)FightScene.Add(Field<Component>(screen, "_missionReward").gameObject, typeof(FadeOutHorizontalScrollItem))).enabled = false;
                    Played(ScienceBar(screen), "ShowNext", "ShowExperienceCalculation");
                }
            },
            // The science bar, whose count the popup's clip starts as it shows.
            { typeof(ScienceProgressPopup), popup => Played(ScienceBar(popup), null, "ShowExperienceCalculation") },
            {
                // The offered item's ability row and kit row, each with its view.
                typeof(ItemOfferView), screen =>
                {
                    FightScene.Add(Field<GameObject>(screen, "_abilityRow"), typeof(ItemAbilityRowView));
                    FightScene.Add(Field<GameObject>(screen, "_bundleRow"), typeof(ItemKitRowView));
                }
            },
            {
                // Each reward row's fade-out, which the reward scroll sets up as the row comes (off on the rows' template, as the
                // scene holds it); the rows' template, which their pool copies; the science bar, whose count the clip of the
                // science page (ShowNext) starts.
                typeof(PvePvpRewardScreen), screen =>
                {
                    GameObject row = Field<Component>(screen, "_rewardItem").gameObject;
                    ((Behaviour)FightScene.Add(row, typeof(FadeOutHorizontalScrollItem))).enabled = false;
                    row.SetActive(false);
                    Played(ScienceBar(screen), "ShowNext", "ShowExperienceCalculation");
                }
            },
            {
                // The player's info tab, with its buttons that edit the name and open the avatars, its armor tab, and the tabs'
                // buttons (OpenTab with the tab's index).
                typeof(PlayerProfileScreen), screen =>
                {
                    GameObject tab = StartObjects.Child(screen.gameObject, "InfoTab");
                    Component info = FightScene.Add(tab, typeof(PlayerProfileTab));
                    Clicked(StartObjects.Child(tab, "ShowEditNamePopup"), info, "ShowEditNamePopup");
                    Clicked(StartObjects.Child(tab, "ShowAvatarsPopup"), info, "ShowAvatarsPopup");
                    FightScene.Add(StartObjects.Child(screen.gameObject, "ArmorTab"), typeof(global::UI.Screens.PlayerProfile.Armor.ProfileArmorTab));
                    StartObjects.Set(screen, "_screenTabs", new[] { "InfoTabButton", "ArmorTabButton" }.Select((name, index) =>
                    {
                        GameObject button = StartObjects.Child(screen.gameObject, name);
                        Clicked(button, screen, "OpenTab").Number = index;
                        return (PlayerProfileScreenTab)FightScene.Add(button, typeof(PlayerProfileScreenTab));
                    }).ToArray());
                }
            },
            {
                // The button to the promo code's popup; the tabs (SelectTab with the tab's index) and their parts: the switches,
                // the quality, frame rate and language, the time zone's button and the push notifications' list and switch.
                typeof(global::UI.Screens.Settings.SettingsScreen), screen =>
                {
                    GameObject button = StartObjects.Child(screen.gameObject, "PromoButton");
                    var promo = button.AddComponent<OpenScreenOnClick>();
                    promo.Screen = ScreenType.PromoPopup;
                    Clicked(button, promo, "OnClick");
                    Component tabs = FightScene.Add(StartObjects.Child(screen.gameObject, "Tabs"), typeof(TabController));
                    for (int index = 0; index < 3; index++)
                    {
                        Clicked(StartObjects.Child(tabs.gameObject, "Tab" + index), tabs, "SelectTab").Number = index;
                    }
                    foreach (Type part in new[] { typeof(SoundButton), typeof(MusicButton), typeof(VibroButton), typeof(ChangeQualityButton), typeof(LanguageSelection) })
                    {
                        FightScene.Add(StartObjects.Child(tabs.gameObject, part.Name), part);
                    }
                    // The languages' row, a template that their pool copies, its button named after the language's title.
                    Component languages = tabs.GetComponentInChildren<LanguageSelection>(true);
                    FightScene.Fill(languages);
                    var language = Field<Component>(languages, "_languageItemPrefab");
                    language.gameObject.SetActive(false);
                    FightScene.Fill(language);
                    var choice = StartObjects.Child(language.gameObject, "LanguageItem", typeof(ButtonName));
                    choice.GetComponent<ButtonName>().Row = Field<Component>(language, "_title").transform;
                    Clicked(choice, language, "OnClick");
                    // The frame-rate switch: a toggle of each level (ChangeFpsToggle30, ChangeFpsToggle60), whose tap sets
                    // it, both on the switch's animator.
                    var fpsSwitch = StartObjects.Child(tabs.gameObject, "FpsSwitch", typeof(Animator)).GetComponent<Animator>();
                    foreach (FpsTargetManager.FpsLevel level in new[] { FpsTargetManager.FpsLevel.FpsMin, FpsTargetManager.FpsLevel.FpsMax })
                    {
                        GameObject toggle = StartObjects.Child(fpsSwitch.gameObject, typeof(ChangeFpsToggle).Name + (int)level);
                        Component fps = FightScene.Add(toggle, typeof(ChangeFpsToggle));
                        StartObjects.Set(fps, "_fpsLevel", level);
                        StartObjects.Set(fps, "_animator", fpsSwitch);
                        Clicked(toggle, fps, "OnClick");
                    }
                    GameObject time = StartObjects.Child(tabs.gameObject, "TimeZone");
                    Clicked(StartObjects.Child(time, "ChangeTime"), FightScene.Add(time, typeof(ChangeTimeInSettings)), "ChangeTime");
                    var push = (PushNotificationsTab)FightScene.Add(StartObjects.Child(tabs.gameObject, "PushNotifications"), typeof(PushNotificationsTab));
                    StartObjects.Set(push, "_notificationItemPrefab", Prefab(typeof(NotificationItem)).GetComponent<NotificationItem>());
                    Clicked(StartObjects.Child(tabs.gameObject, "EnableOrDisableAllNotifications"), push, "EnableOrDisableAllNotifications");
                    Clicked(StartObjects.Child(tabs.gameObject, "OpenNotificationTimeSettings"), push, "OpenNotificationTimeSettings");
                }
            },
            // The header's one label (the code sets the header into each).
            { typeof(OkCancelPopup), popup => StartObjects.Set(popup, "_titleLabels", new[] { StartObjects.Child(popup.gameObject, "Title", typeof(Text)).GetComponent<Text>() }) },
            { typeof(OkWindowPopup), popup => StartObjects.Set(popup, "_titleLabels", new[] { StartObjects.Child(popup.gameObject, "Title", typeof(Text)).GetComponent<Text>() }) },
            {
                // A wheel of hours is its own vertical scroll (which hears the drags on it), which its screen sets (no reset
                // on enable): its view 4 rows of 100 tall with the centre marker in its middle, the rows laid from the
                // content's top; the rows' template, which their pool copies.
                typeof(TimeScroll), wheel =>
                {
                    UnityEngine.Object.DestroyImmediate(Field<Component>(wheel, "_scroll").gameObject);
                    var scroll = (ScrollRectSnap)FightScene.Add(wheel.gameObject, typeof(ScrollRectSnap));
                    StartObjects.Set(wheel, "_scroll", scroll);
                    scroll.horizontal = false;
                    scroll.OneDirection = false;
                    scroll.ResetScrollOnEnable = false;
                    scroll.viewport = (RectTransform)wheel.transform;
                    scroll.viewport.sizeDelta = new Vector2(100f, 400f);
                    scroll.content = StartObjects.Child(wheel.gameObject, "Content", typeof(RectTransform)).GetComponent<RectTransform>();
                    scroll.content.anchorMin = scroll.content.anchorMax = scroll.content.pivot = new Vector2(0.5f, 1f);
                    GameObject row = ((Component)typeof(VerticalRoundVirtualList<TimeItem>).GetField("_item", BindingFlags.Instance | BindingFlags.NonPublic)
                        .GetValue(wheel)).gameObject;
                    row.AddComponent<RectTransform>().anchorMin = row.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1f);
                    row.SetActive(false);
                }
            },
            {
                // The name's field, whose onValueChanged calls OnInputFieldChange, as the prefab's event does (no button).
                typeof(SetUsernamePopup), popup =>
                {
                    UnityEngine.Object.DestroyImmediate(popup.transform.Find("InputFieldChange").gameObject);
                    ConsoleParts.Click(Field<InputField>(popup, "_inputField").gameObject, popup, "OnInputFieldChange");
                }
            },
            {
                // The code's three parts, each a field with its placeholder.
                typeof(PromoPopupScreen), screen => StartObjects.Set(screen, "_promoParts", Enumerable.Range(0, 3).Select(part =>
                {
                    var field = StartObjects.Child(screen.gameObject, "PromoPart" + part, typeof(InputField)).GetComponent<InputField>();
                    field.placeholder = StartObjects.Child(field.gameObject, "Placeholder", typeof(Text)).GetComponent<Text>();
                    return field;
                }).ToArray())
            },
            {
                // The list's movement; the chest's clips on the screen's animator: the opening, once its model is
                // loaded (BuyResult), shows the chest and ends with it shown; the flying rewards' clip starts them.
                typeof(ChestScreen), screen =>
                {
                    FightScene.Add(screen.gameObject, typeof(ListItemsMovement));
                    StartObjects.Set(screen, "_animator", screen.GetComponent<Animator>());
                    // The flying reward's row, inactive till its controller shows it.
                    Field<Component>(Field<Component>(screen, "_flyingRewards"), "_flyingItem").gameObject.SetActive(false);
                    foreach (string message in new[] { "StartShowChestItem", "OnChestItemShown", "ShowFlyingRewards" })
                    {
                        ClipEvent clip = Played(screen, null, message);
                        clip.StartedByInteger = message == "ShowFlyingRewards" ? "RewardState" : "ChestState";
                        clip.StartedByValue = message == "ShowFlyingRewards" ? (int)ChestScreen.RewardState.ShowFlyingRewards : (int)ChestScreen.ChestState.BuyResult;
                    }
                }
            },
            {
                // A chest's reward row: its count; the screens that show such rows, over which its tap opens the reward's
                // information; the flying reward's clip, which its trigger starts, ends asking for the next.
                typeof(PopupItemView), row =>
                {
                    StartObjects.Set(row, "_countLabels", new List<Text> { StartObjects.Child(row.gameObject, "Count", typeof(Text)).GetComponent<Text>() });
                    StartObjects.Set(row, "_screensWithAllowedInfoPopups", new List<ScreenType> { ScreenType.ChestScreen, ScreenType.GetMultiOfferPopup });
                    Played(row, "show", "OnShowNext");
                }
            },
            {
                // The reward popup's clip as it shows, which shows its first row, and each row's, which asks for the next.
                typeof(GetResourcePopup), popup => Played(popup, null, "OnShowFirstItem")
            },
            { typeof(GetResourceItem), row => Played(row, null, "OnShowNext") },
            {
                // A recipe's row: the craft's clip on the row's own animator, which its Evolve trigger starts, ends by
                // opening the reward popup; its three part slots (the data's recipe takes three parts).
                typeof(CraftRow), row =>
                {
                    StartObjects.Set(row, "_animator", row.GetComponent<Animator>());
                    StartObjects.Set(row, "_parts", Enumerable.Range(0, 3).Select(slot => (CraftItemPart)FightScene.Add(StartObjects.Child(row.gameObject, "Part" + slot), typeof(CraftItemPart))).ToList());
                    Played(row, "Evolve", "OnCraftAnimationEnded");
                }
            },
            {
                // The reactor's upgrade clip on the screen's animator, which its Animate trigger starts, ends by showing the
                // bought level and the next.
                typeof(global::UI.Screens.Reactor.ReactorScreen), screen => Played(screen, "Animate", "OnUpgradeAnimationFinished")
            },
            {
                // Futuris's five slots (the fifth the special item's), each a button (Slot0-Slot4) that opens its item's info.
                typeof(global::UI.Futuris.FuturisScreen), screen => StartObjects.Set(screen, "_slots", Enumerable.Range(0, 5).Select(slot =>
                {
                    GameObject item = StartObjects.Child(screen.gameObject, "Slot" + slot);
                    return (global::UI.Futuris.FuturisItemSlot)Clicked(item, FightScene.Add(item, typeof(global::UI.Futuris.FuturisItemSlot)), "OnClick").Target;
                }).ToList())
            },
            {
                // A profile row's equip button, which its animator's states show on an item not worn.
                typeof(ProfileScreenListItem), row =>
                {
                    var shows = row.gameObject.AddComponent<StateShows>();
                    shows.Animator = Field<Animator>(row, "_animator");
                    shows.Parameter = "State";
                    shows.States = new[] { (int)ProfileScreenListItem.State.Default, (int)ProfileScreenListItem.State.Selected };
                    shows.Part = row.transform.Find("EquipItem").gameObject;
                }
            },
            // The diff's fade after an animated step (the reactor's).
            { typeof(SlicedProgressbar), bar => Field<Component>(bar, "_diff").gameObject.AddComponent<CanvasGroup>() },
            {
                // The fight's statistics: each bar with the Image that its row tints; the advice's button, which opens the
                // advised item's upgrade.
                typeof(global::UI.Screens.BaseMission.UpgradeRecommendationScreen), screen =>
                {
                    FillPlain(screen.gameObject, screen, 4);
                    foreach (DeltaProgressbar bar in screen.GetComponentsInChildren<DeltaProgressbar>(true))
                    {
                        bar.gameObject.AddComponent<Image>();
                    }
                    Component button = Field<Component>(Field<object>(screen, "_recommendationView"), "_equipmentButton");
                    Clicked(StartObjects.Child(button.gameObject, "ShowEquipmentUpgrade"), button, "ShowEquipmentUpgrade");
                }
            },
            {
                // The phrases' scroll, which each tap sets back to its start; the fade-out's end, which its state's
                // broadcaster tells the screen.
                typeof(DialogScreen), screen =>
                {
                    FightScene.Add(StartObjects.Child(screen.gameObject, "PhrasesScroll"), typeof(ScrollRectSnap));
                    ClipEvent.Add(screen, "ExitDialog", null, "DialogScreen.eventOnFadeOutFinish");
                }
            },
            {
                // The choice's clip (the agreement's or the time-out's), which ends with its event to the screen's broadcaster.
                typeof(ResurrectScreen), screen =>
                {
                    screen.gameObject.AddComponent<MecanimEventBroadcaster>();
                    ClipEvent clip = ClipEvent.Add(screen, null, "EventHandler");
                    clip.Argument = "OnFinish";
                    clip.StartedByInteger = "Choice";
                }
            },
            {
                // A drone's row: its button (onClick Select), which selects, sends or unloads the drone.
                typeof(DroneItem), item =>
                {
                    FightScene.Add(item.gameObject, typeof(global::UI.Screens.Story.TutorialButton));
                    Clicked(StartObjects.Child(item.gameObject, "Drone"), item, "Select");
                }
            },
            {
                // A weapon's row: its icon's button, named after the weapon's title.
                typeof(WeaponSelectItem), row =>
                {
                    var button = StartObjects.Child(row.gameObject, "WeaponIcon", typeof(ButtonName));
                    button.GetComponent<ButtonName>().Row = Field<Component>(row, "_title").transform;
                    Clicked(button, row.GetComponent<global::UI.Screens.PlayerProfile.Weapons.WeaponIcon>(), "OnClick");
                }
            },
            // The selected drone's upgrade (the screen's upgrade mode).
            { typeof(DronesScreen), screen => FightScene.Add(StartObjects.Child(screen.gameObject, "DroneUpgrade"), typeof(DroneUpgradeScreen)) },
            {
                // The task's row; the tabs, Active and Completed (ActiveTab, CompletedTab), each a button that selects its list.
                typeof(TaskScreen), screen =>
                {
                    StartObjects.Set(screen.GetComponent<ContainerManager>(), "_itemPrefab", Prefab(typeof(TaskListItem)));
                    foreach (TaskScreenTab.Type tab in new[] { TaskScreenTab.Type.Active, TaskScreenTab.Type.Completed })
                    {
                        GameObject button = StartObjects.Child(screen.gameObject, tab + "Tab");
                        Component part = FightScene.Add(button, typeof(TaskScreenTab));
                        StartObjects.Set(part, "_type", tab);
                        Clicked(button, part, "OnClick");
                    }
                }
            },
            // The PvP challenge's rows of places one to three.
            { typeof(global::UI.Screens.PvpChallenge.PvpChallenge), screen => StartObjects.Set(screen, "_rows",
                Enumerable.Range(0, 3).Select(place => new global::UI.Screens.PvpChallenge.PvpChallenge.Row()).ToList()) },
            // The challenge reward's container beside it, a reward's row each.
            { typeof(global::UI.Screens.PvpChallenge.PvpChallengeReward), screen => StartObjects.Set(FightScene.Add(screen.gameObject, typeof(ContainerManager)),
                "_itemPrefab", Prefab(typeof(global::UI.Screens.Campaign.PvpDailyRewardView))) },
            // A polygon slot's units, each a row the screen inits (its second tap sets it in the slot).
            { typeof(global::UI.Polygon.Platz.PlatzSlotUnitScreen), screen => StartObjects.Set(screen.gameObject.AddComponent<ContainerManager>(), "_itemPrefab", Prefab(typeof(global::UI.Polygon.Platz.PlatzSlotUnitItemView))) },
            {
                // A missing resource's row: its count and its money's icon.
                typeof(NotEnoughResourcesWindow), screen =>
                {
                    var row = StartObjects.Prefab("ResourceRow", typeof(RectTransform), typeof(Text));
                    StartObjects.Child(row, "Icon", typeof(Image));
                    StartObjects.Set(Field<ContainerManager>(screen, "_resources"), "_itemPrefab", row);
                }
            },
            { typeof(MailScreen), screen => FightScene.Add(Field<Component>(screen, "_mailTextScrollRect").gameObject, typeof(ScrollRectPositionResetter)) },
            { typeof(MailPopup), screen => FightScene.Add(Field<Component>(screen, "_mailTextScrollRect").gameObject, typeof(ScrollRectPositionResetter)) },
            // The audio letter's button.
            { typeof(AudioButton), button => Clicked(StartObjects.Child(button.gameObject, "Play"), button, "Play") },
            {
                // The weapon's bonus, a button.
                typeof(WeaponUpgradeScreen), screen =>
                {
                    GameObject item = StartObjects.Child(screen.gameObject, "Bonus");
                    Component bonus = FightScene.Add(item, typeof(WeaponBonusItem));
                    Clicked(item, bonus, "OnClick");
                    StartObjects.Set(screen, "_bonusItems", new[] { (WeaponBonusItem)bonus });
                }
            },
            {
                // The buttons' animators, which show whether they can be pressed.
                typeof(ServerSide.UserInfoComponents.ExchangeWeaponExperience), screen =>
                {
                    foreach (string button in new[] { "_increaseButton", "_decreaseButton", "_buyButton" })
                    {
                        Field<GameObject>(screen, button).AddComponent<Animator>();
                    }
                }
            },
            // The avatars' template, which their pool copies.
            { typeof(PlayerAvatar), avatar => avatar.gameObject.SetActive(false) },
            {
                // A store's row, a template that its pool copies, with its Buy button.
                typeof(global::UI.Screens.FightPrepare.Coop.Shop.StoreItem), item =>
                {
                    Clicked(StartObjects.Child(item.gameObject, "Buy"), item, "Buy");
                    item.gameObject.SetActive(false);
                }
            },
            {
                typeof(PsiCapsuleUnitScreen), screen =>
                {
                    FightScene.Add(Field<Component>(screen, "_rawImage").gameObject, typeof(TouchDragBroadcaster));
                    FightScene.Add(Field<Component>(screen, "_rawImage").gameObject, typeof(TouchPinchBroadcaster));
                }
            }
        };

        // A part's other handlers that its prefab's buttons call, by class and name (the code marks them [UsedImplicitly], a
        // mark that its build drops): an enemy's row, a drone slot's buy, a craft part's and a reward item's information and
        // the bank's scroll to the social offers.
        private static readonly string[] PartHandlers =
        {
            "EnemyItem.OnItemClicked", "BuyDroneComponent.BuyDrone", "CraftItemPart.OpenInformationPopup", "PopupItemView.ShowInformationPopup",
            "ScrollToSocialOffers.Scroll"
        };

        // The engine's messages and the serializer's and disposal's calls, which no button makes.
        private static readonly string[] Messages =
        {
            "Awake", "Start", "Update", "LateUpdate", "FixedUpdate", "OnEnable", "OnDisable", "OnDestroy", "OnGUI", "OnValidate", "Reset",
            "OnApplicationQuit", "OnBeforeSerialize", "OnAfterDeserialize", "Dispose"
        };

        // Adds to the scene's UIManager each screen it opens that it does not list yet.
        public static void Add(UIManager manager, bool fight)
        {
            CloseButton(manager.gameObject, fight);
            // The flags' art that the screens find by name: the teams' default flags, blank.
            foreach (string flag in new[] { "EVB", "EVR" })
            {
                var sprite = BlankSprite();
                sprite.name = flag;
                Resources.AddPlaceholder("UI/FlagsIcons/UI_FlagsSmall/" + flag, sprite);
            }
            var settings = (ScreenSettings)typeof(UIManager).GetField("_screenSettings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            // A parallel session's popup, which has no class of its own (Base and the fight): its button quits, as the back
            // key does on it.
            var parallel = StartObjects.Prefab("ParallelSessionPopup", typeof(RectTransform), typeof(Animator));
            Clicked(StartObjects.Child(parallel, "Exit"), parallel.AddComponent<ExitScreen>(), "ExitFromGame");
            settings.Screens.Add(new UIManager.ScreenData { ScreenType = ScreenType.ParallelSessionPopup, ScreenElements = new[] { new UIManager.ScreenElementData(parallel) } });
            if (!fight)
            {
                // An item's kit popup (its ability popup is filled as the other screens are): a kit item's row, its title
                // and its icon.
                var kit = Prefab(typeof(ItemKitScreen));
                var kitRow = StartObjects.Prefab("KitItemRow", typeof(RectTransform), typeof(Text));
                StartObjects.Child(kitRow, "Icon", typeof(Image));
                StartObjects.Set(Field<ContainerManager>(kit.GetComponent<ItemKitScreen>(), "_items"), "_itemPrefab", kitRow);
                settings.Screens.Add(new UIManager.ScreenData { ScreenType = ScreenType.ItemKit, ScreenElements = new[] { new UIManager.ScreenElementData(kit) } });
            }
            foreach (Type type in typeof(UIManager).Assembly.GetTypes().Where(type => !type.IsDefined(typeof(ObsoleteAttribute), false)))
            {
                foreach (UiScreen screen in type.GetCustomAttributes(typeof(UiScreen), false))
                {
                    bool opened = fight ? FightOnly.Contains(screen.Type) || AlsoInFight.Contains(screen.Type) : !FightOnly.Contains(screen.Type);
                    Type chosen;
                    if (opened && (!Chosen.TryGetValue(screen.Type, out chosen) || chosen == type) && !settings.Screens.Exists(data => data.ScreenType == screen.Type))
                    {
                        settings.Screens.Add(new UIManager.ScreenData { ScreenType = screen.Type, ScreenElements = new[] { new UIManager.ScreenElementData(Prefab(type)) } });
                    }
                }
            }
        }

        // The close button that Base shows over its screens (not over the Base and globe screens, which have their own,
        // nor over the loader while a screen waits for the server, nor over the connection's screens, where back quits,
        // nor over the others whose back the back key's controller sends itself: the dialog's skip, the HQ movie's, ...,
        // nor over the fight's loading screens, which a fight's start closes).
        // A fight's shows only over the player's profile and the popups that its screens open (AlsoInFight), not over the
        // fight's own screens (its HUD, splashes, results and the terror's rewards, which a terror's fight ends on).
        private static void CloseButton(GameObject ui, bool fight)
        {
            var close = new GameObject("CloseButton", typeof(Image), typeof(Button));
            close.SetActive(false);
            var button = close.AddComponent<CloseButton>();
            StartObjects.Set(button, "_hideOnScreens", fight ? Enum.GetValues(typeof(ScreenType)).Cast<ScreenType>()
                .Where(type => type == ScreenType.TerrorRewardsPve || !AlsoInFight.Contains(type)).ToList()
                : new List<ScreenType> { ScreenType.Base, ScreenType.GlobeScreen, ScreenType.Loader,
                ScreenType.ParallelSessionPopup, ScreenType.LostConnection, ScreenType.TechWork, ScreenType.Dialog, ScreenType.HQMovie,
                ScreenType.CoopInvite, ScreenType.AssetsLoadingScreen, ScreenType.BaseDefenceMenu,
                ScreenType.FightLoad, ScreenType.FightLoadBigImage });
            button.OnAfterDeserialize();
            ConsoleParts.Click(close, button, "OnClick");
            close.SetActive(true);
            // Woken apart from the UI (the fight's stays off till its screens are in); a fight's then waits hidden for a
            // screen it shows over (its HUD is none).
            close.SetActive(!fight);
            close.transform.SetParent(ui.transform, false);
        }

        // Blank art: a sprite of one pixel.
        internal static Sprite BlankSprite()
        {
            return Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
        }

        // A screen's prefab: its class on a blank object, a button for each of its handlers (its public methods without
        // arguments, which its buttons' persistent onClick calls name) named after what it does, and the parts its code
        // reads as blank children. A list's row prefab is made the same way.
        internal static GameObject Prefab(Type type)
        {
            var prefab = StartObjects.Prefab(type.Name, typeof(RectTransform), typeof(Animator), typeof(CanvasGroup));
            var screen = FightScene.Add(prefab, type);
            var names = new HashSet<string>();
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (method.DeclaringType.Assembly == type.Assembly && method.ReturnType == typeof(void) && method.GetParameters().Length == 0
                    && !method.IsSpecialName && !Messages.Contains(method.Name))
                {
                    Clicked(StartObjects.Child(prefab, ButtonName(method.Name, type, names)), screen, method.Name);
                }
            }
            FightPrepare.Filled(prefab);
            foreach (MonoBehaviour part in prefab.GetComponentsInChildren<MonoBehaviour>(true).Where(part => HandSet.ContainsKey(part.GetType())).ToList())
            {
                HandSet[part.GetType()](part);
            }
            Rowed(prefab);
            FightPrepare.Filled(prefab);
            Labeled(prefab);
            foreach (VirtualList list in prefab.GetComponentsInChildren<VirtualList>(true).Where(list => Rows.ContainsKey(list.GetType())))
            {
                list.Item = Prefab(Rows[list.GetType()]);
            }
            foreach (MonoBehaviour part in prefab.GetComponentsInChildren<MonoBehaviour>(true))
            {
                foreach (FieldInfo field in Serialized(part.GetType())
                    .Where(field => field.FieldType == typeof(ContainerManager) && ContainerRows.ContainsKey(field.DeclaringType.Name + "." + field.Name) && field.GetValue(part) != null))
                {
                    StartObjects.Set(field.GetValue(part), "_itemPrefab", Prefab(ContainerRows[field.DeclaringType.Name + "." + field.Name]));
                }
            }
            foreach (MonoBehaviour part in prefab.GetComponentsInChildren<MonoBehaviour>(true).Where(part => part.GetType().Assembly == type.Assembly))
            {
                FillPlain(part.gameObject, part, 4);
            }
            // The rows' templates (Templates), hidden; a plain class's FillPlain hides as it makes it.
            foreach (MonoBehaviour part in prefab.GetComponentsInChildren<MonoBehaviour>(true))
            {
                foreach (FieldInfo field in Serialized(part.GetType()).Where(field => Templates.Contains(field.DeclaringType.Name + "." + field.Name)))
                {
                    ((Component)field.GetValue(part)).gameObject.SetActive(false);
                }
            }
            // A part's own buttons: each of its click handlers (On...Click, PartHandlers), a button on the part.
            foreach (MonoBehaviour part in prefab.GetComponentsInChildren<MonoBehaviour>(true).Where(part => part != screen && part.GetType().Assembly == type.Assembly).ToList())
            {
                foreach (MethodInfo method in part.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(method => method.GetParameters().Length == 0
                    && method.ReturnType == typeof(void) && (method.Name.StartsWith("On") && method.Name.EndsWith("Click") || PartHandlers.Contains(method.DeclaringType.Name + "." + method.Name))
                    && !part.GetComponentsInChildren<PersistentClick>(true).Any(click => click.Target == part && click.Method == method.Name)))
                {
                    Clicked(StartObjects.Child(part.gameObject, ButtonName(method.Name, part.GetType(), names)), part, method.Name);
                }
            }
            return Completed(prefab);
        }

        // The rows that a part indexes by a count in a list of its labels, by the list's holder's class and field: as many
        // as the count can reach (a technology's profits, five shown).
        private static readonly Dictionary<string, int> IndexedLabels = new Dictionary<string, int>
        {
            { "TechnologyInfoView._benefits", 5 },
            { "NewTechnologyScreen._benefits", 5 }
        };

        // Each empty list of labels that a part writes gets its labels, blank children of its holder: one, or as many as
        // IndexedLabels says; each a label with its animator (a profit's row sets its type there).
        private static void Labeled(GameObject prefab)
        {
            foreach (MonoBehaviour part in prefab.GetComponentsInChildren<MonoBehaviour>(true).Where(part => part.GetType().Assembly == typeof(UIManager).Assembly).ToList())
            {
                foreach (FieldInfo field in Serialized(part.GetType()).Where(field => (field.FieldType == typeof(Text[]) || field.FieldType == typeof(List<Text>)
                    || IndexedLabels.ContainsKey(field.DeclaringType.Name + "." + field.Name)) && ((System.Collections.IList)field.GetValue(part) ?? new object[0]).Count == 0))
                {
                    int count;
                    var labels = Enumerable.Range(0, IndexedLabels.TryGetValue(field.DeclaringType.Name + "." + field.Name, out count) ? count : 1)
                        .Select(index => StartObjects.Child(part.gameObject, field.Name + index, typeof(RectTransform), typeof(Text), typeof(Animator))).ToList();
                    if (field.FieldType == typeof(List<GameObject>))
                    {
                        field.SetValue(part, labels);
                    }
                    else
                    {
                        var texts = labels.Select(label => label.GetComponent<Text>());
                        field.SetValue(part, field.FieldType.IsArray ? (object)texts.ToArray() : texts.ToList());
                    }
                }
            }
        }

        // The phrase of each label that the code fills with a value (UpdatePhrase), as its prefab sets it, by its holder's
        // class and field.
        private static readonly Dictionary<string, string> ValuePhrases = new Dictionary<string, string>
        {
            { "ChestScreen._premiumExtraLabels", "ChestScreen_PremiumExtra" },
            { "EventChestScreen._openSoloLabel", "EventChestScreen_OpenSolo" },
            { "EventChestScreen._openMultLabel", "EventChestScreen_OpenMult" },
            { "PopupItemView._premiumExtraLabel", "PopupItemView_PremiumExtra" },
            { "RestoreEnergyPopup._incForStimulantsLabel", "RestoreEnergyPopup_IncForStimulants" },
            { "RestoreEnergyPopup._incForGemsLabel", "RestoreEnergyPopup_IncForGems" },
            { "RestoreEnergyPopup._titleText", "RestoreEnergyPopup_Title" },
            { "MultiUpgradeButton._stepText", "MultiUpgradeButton_Step" },
            { "MultiUpgradeButton._discountText", "MultiUpgradeButton_Discount" },
            { "GoToTechPopup._title", "GoToTechPopup_Title" },
            { "DailyQuestsScreen._timePhrase", "DailyQuestsScreen_Time" },
            { "QuestPanel._timePhrase", "QuestPanel_Time" },
            { "CoopDominationBonusInfo._bonusValue", "CoopDominationBonusInfo_Value" },
            { "SettingsScreen._socialHint", "SettingsScreen_SocialHint" },
            { "ChangeTimeInSettings._changeAllowancePeriod", "ChangeTimeInSettings_AllowancePeriod" },
            { "ChangeTimeInSettings._serverTimeZoneInHours", "ChangeTimeInSettings_ServerTimeZone" },
            { "NewLevelScreen._level", "NewLevelScreen_Level" },
            { "ReactorScreen._requirements", "ReactorScreen_Requirements" },
            { "PopupEvolveItem._gotLevelPhrase", "PopupEvolveItem_GotLevel" },
            { "AirDefenceScreen._techPhrase", "AirDefenceScreen_Tech" },
            { "MailScreen._expireTimer", "LetterExpireTimer_Expire" },
            { "PremiumTimer._label", "PremiumTimer_Label" },
            { "PremiumScreen._gemsReward", "PremiumScreen_GemsReward" },
            { "PremiumScreen._additionalConsumablesInfo", "PremiumScreen_AdditionalConsumables" },
            { "PremiumScreen._bigOfferDurationLabels", "PremiumScreen_BigOfferDuration" }
        };

        // A part's value labels get their phrases (a label without its SetPhrase gets one); a list of them, one label.
        private static void Phrased(MonoBehaviour part)
        {
            foreach (FieldInfo field in Serialized(part.GetType()).Where(field => ValuePhrases.ContainsKey(field.DeclaringType.Name + "." + field.Name)))
            {
                var list = field.GetValue(part) as System.Collections.IList;
                if (list != null && list.Count == 0)
                {
                    var label = (SetPhrase)FightScene.Add(StartObjects.Child(part.gameObject, field.Name), typeof(SetPhrase));
                    list = field.FieldType.IsArray ? (System.Collections.IList)new[] { label } : new List<SetPhrase> { label };
                    field.SetValue(part, list);
                }
                foreach (Component label in list != null ? list.Cast<Component>() : new[] { (Component)field.GetValue(part) })
                {
                    (label.GetComponent<SetPhrase>() ?? label.gameObject.AddComponent<SetPhrase>()).Phrase = ValuePhrases[field.DeclaringType.Name + "." + field.Name];
                }
            }
        }

        // The generic rest of a prefab: the parts of its parts; each of the game's parts has its animator, a part of an
        // abstract engine kind (a layout group) is of its first concrete kind, and a settings asset it points at is
        // blank; a virtual list scrolls its content in its scroll rect, and every scroll rect has its viewport and
        // content; all its parts are UI objects.
        private static GameObject Completed(GameObject prefab)
        {
            FightPrepare.Filled(prefab);
            foreach (MonoBehaviour part in prefab.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Phrased(part);
            }
            foreach (MonoBehaviour part in prefab.GetComponentsInChildren<MonoBehaviour>(true).Where(part => part.GetType().Assembly == typeof(UIManager).Assembly))
            {
                // A part added for another's RequireComponent (a stat row's delta value) is loaded as the others are.
                StartObjects.Deserialized(part, 3);
                if (part.GetComponent<Animator>() == null)
                {
                    part.gameObject.AddComponent<Animator>();
                }
                foreach (FieldInfo field in Serialized(part.GetType()).Where(field => field.FieldType.IsAbstract && field.FieldType.Assembly == typeof(Component).Assembly
                    && typeof(Component).IsAssignableFrom(field.FieldType) && (field.GetValue(part) as UnityEngine.Object) == null))
                {
                    Type kind = field.FieldType.Assembly.GetTypes().First(concrete => !concrete.IsAbstract && field.FieldType.IsAssignableFrom(concrete));
                    field.SetValue(part, FightScene.Add(StartObjects.Child(part.gameObject, field.Name), kind));
                }
                foreach (FieldInfo field in Serialized(part.GetType()).Where(field => IsAsset(field) && (field.GetValue(part) as UnityEngine.Object) == null))
                {
                    field.SetValue(part, Asset(field.FieldType));
                }
            }
            foreach (VirtualList list in prefab.GetComponentsInChildren<VirtualList>(true).Where(list => list.ScrollRect.GetComponent<ScrollRect>() == null))
            {
                list.ScrollRect.gameObject.AddComponent<ScrollRect>();
            }
            foreach (ScrollRect scroll in prefab.GetComponentsInChildren<ScrollRect>(true))
            {
                scroll.viewport = scroll.viewport ?? StartObjects.Child(scroll.gameObject, "Viewport", typeof(RectTransform)).GetComponent<RectTransform>();
                scroll.content = scroll.content ?? StartObjects.Child(scroll.viewport.gameObject, "Content", typeof(RectTransform)).GetComponent<RectTransform>();
            }
            foreach (Transform part in prefab.GetComponentsInChildren<Transform>(true))
            {
                part.gameObject.AddComponent<RectTransform>();
            }
            // A part's container that was its child's plain transform is that child's rect transform now.
            foreach (MonoBehaviour part in prefab.GetComponentsInChildren<MonoBehaviour>(true))
            {
                foreach (FieldInfo field in Serialized(part.GetType()).Where(field => field.FieldType == typeof(Transform)))
                {
                    var container = (Transform)field.GetValue(part);
                    if ((object)container != null && container == null)
                    {
                        field.SetValue(part, container.gameObject.transform);
                    }
                }
            }
            return prefab;
        }

        // A settings asset that a part points at: an asset of the game's class with its own lists empty.
        private static bool IsAsset(FieldInfo field)
        {
            return typeof(ScriptableObject).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && field.FieldType.Assembly == typeof(UIManager).Assembly;
        }

        private static ScriptableObject Asset(Type type)
        {
            var asset = ScriptableObject.CreateInstance(type);
            StartObjects.Deserialized(asset, 1);
            return asset;
        }

        // The league places' digits, blank art.
        private static ScriptableObject LeagueDigits()
        {
            var digits = Asset(typeof(global::UI.Screens.LeagueScreen.LeagueIcons));
            StartObjects.Set(digits, "Settings", Enumerable.Range(0, 10).Select(digit => new global::UI.Screens.LeagueScreen.LeagueIcons.DigitSetting
                { Digit = digit.ToString(), Image = BlankSprite() }).ToList());
            return digits;
        }

        // A button whose onClick the prefab points at a handler.
        private static PersistentClick Clicked(GameObject button, Component target, string method)
        {
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            return ConsoleParts.Click(button, target, method);
        }

        // A clip whose event calls the handler, and no button for it (its prefab has none).
        private static ClipEvent Played(Component part, string trigger, string handler)
        {
            foreach (PersistentClick click in part.GetComponentsInChildren<PersistentClick>(true).Where(click => click.Method == handler).ToList())
            {
                UnityEngine.Object.DestroyImmediate(click.gameObject);
            }
            return ClipEvent.Add(part, trigger, handler);
        }

        // The science bar on the screen's own object, which its clip's event reaches, with its parts; its count takes a second.
        private static Component ScienceBar(Component screen)
        {
            UnityEngine.Object.DestroyImmediate(Field<Component>(screen, "_scienceProgressBar").gameObject);
            Component bar = FightScene.Add(screen.gameObject, typeof(ScienceProgressBar));
            StartObjects.Set(screen, "_scienceProgressBar", bar);
            FightPrepare.Filled(screen.gameObject);
            Component count = Field<Component>(bar, "_progressBar");
            StartObjects.Set(count, "_showingSpeed", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            StartObjects.Set(count, "_textSpeed", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            StartObjects.Set(count, "_durationScale", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            return screen;
        }

        private static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        // The parts that a component's serialized plain classes (settings, tabs, page elements, and those its lists hold)
        // point at, as blank children or blank settings assets.
        private static void FillPlain(GameObject owner, object target, int depth)
        {
            foreach (FieldInfo field in Serialized(target.GetType()).Where(field => depth > 0 && !field.IsInitOnly))
            {
                object value = field.GetValue(target);
                var list = value as System.Collections.IList;
                foreach (object plain in (list != null ? list.Cast<object>() : new[] { value }).Where(plain => plain != null && !(plain is UnityEngine.Object)
                    && !plain.GetType().IsEnum && plain.GetType().IsSerializable && plain.GetType().Assembly == typeof(UIManager).Assembly))
                {
                    foreach (FieldInfo part in Serialized(plain.GetType()).Where(part => (part.GetValue(plain) as UnityEngine.Object) == null))
                    {
                        if (IsAsset(part))
                        {
                            part.SetValue(plain, Asset(part.FieldType));
                        }
                        else if (part.FieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(part.FieldType) && !part.FieldType.IsAbstract))
                        {
                            GameObject child = StartObjects.Child(owner, field.Name + part.Name);
                            child.SetActive(!Templates.Contains(part.DeclaringType.Name + "." + part.Name));
                            part.SetValue(plain, part.FieldType == typeof(GameObject) ? (object)child
                                : typeof(Transform).IsAssignableFrom(part.FieldType) ? child.AddComponent<RectTransform>() : FightScene.Add(child, part.FieldType));
                        }
                    }
                    FillPlain(owner, plain, depth - 1);
                    if (list == null)
                    {
                        // A struct's filled copy goes back.
                        field.SetValue(target, plain);
                    }
                }
            }
        }

        // The serialized fields of a script or plain class, its base classes' too.
        private static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (; type != null && type != typeof(MonoBehaviour) && type != typeof(object) && type != typeof(ValueType); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(field => field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                {
                    yield return field;
                }
            }
        }

        // The handler's name without its "On", "Click" and "Button" (OnButtonOKClick: OK, OnNextButtonClick: Next), the
        // screen's (or part's) name for its one OnClick or OnButtonClick, or the whole name where that is taken on the screen.
        private static string ButtonName(string method, Type screen, HashSet<string> names)
        {
            string name = method == "OnClick" || method == "OnButtonClick" ? screen.Name : method.StartsWith("On") && method.Length > 2 && char.IsUpper(method[2]) ? method.Substring(2) : method;
            foreach (string word in new[] { "Click", "Press", "Touch", "Button" })
            {
                if (name.Length > word.Length && name.EndsWith(word))
                {
                    name = name.Substring(0, name.Length - word.Length);
                }
                if (name.Length > word.Length && name.StartsWith(word) && char.IsUpper(name[word.Length]))
                {
                    name = name.Substring(word.Length);
                }
            }
            return names.Add(name) ? name : method;
        }
    }
}
