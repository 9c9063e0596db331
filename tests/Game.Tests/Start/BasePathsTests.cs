using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Game.Tests.Network;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI;
using UI.Screens.Chests;
using UnityEngine;
using Xunit;
using static Game.Tests.UI.BaseJobsTests;

namespace Game.Tests.Start
{
    public class BasePathsTests
    {
        // From the start's Base, the paths the data and the start's parts open, each step once the last one's result
        // shows: the globe's quest panel (questFinish, the quest rewarded), the incoming dialog (its own dialog
        // completed), the chest drone's bank (Buy, VideoOffer), the task's jump to its production, the reactor's upgrade
        // (its bar's animation, the server's answer and, once its clip ends, the next level), the letter's bonus (its popup,
        // which the answer opens) and an unread knowledge record (knowledgeBaseRead).
        [Fact]
        public void BasePathsReachTheirResults()
        {
            var user = UserInfo.GetUserInfo;
            string level = null;
            Taps(
                First("GlobeButton"),
                When(seen => true, "TakeReward"),
                When(seen => user().Quests.QuestInfos[0].Status.CurrentValue == QuestInfoBase.StatusType.Rewarded, "GetResourcePopup"),
                OnTop(ScreenType.BaseInfo, "Close"),
                OnTop(ScreenType.Base, "IncomingDialog"),
                When(seen => user().CompletedDialogs.IsCompleted(3), "ChestDrone"),
                OnTop(ScreenType.ChestScreen, "CloseButton"),
                OnTop(ScreenType.Bank, "Buy"),
                When(seen => true, "VideoOffer"),
                OnTop(ScreenType.GetResourcePopup, "GetResourcePopup"),
                OnTop(ScreenType.Bank, "CloseButton"),
                OnTop(ScreenType.Base, "TaskPanel"),
                OnTop(ScreenType.Tasks, "GoToGoal"),
                OnTop(ScreenType.WeaponProduction, "CloseButton"),
                OnTop(ScreenType.Base, "LabButton"),
                When(seen => true, "Reactor"),
                OnTop(ScreenType.GetResourcePopup, "GetResourcePopup"),
                OnTop(ScreenType.RateUsScreen, "Later"),
                OnTop(ScreenType.Base, "Reactor"),
                OnTop(ScreenType.Reactor, "BuyUpgrade"),
                When(seen => seen.Contains("buildingsBuild answered") && user().Buildings.ReactorController.GetCurrentLevel() == 2
                    && Object.FindObjectOfType<global::UI.Screens.Reactor.ReactorScreen>().GetComponentsInChildren<UnityEngine.UI.Text>().Any(label => label.name == "_nextLevel" && label.text.EndsWith("3"))
                    && (level = Object.FindObjectOfType<global::UI.Screens.Reactor.ReactorScreen>().GetComponentsInChildren<UnityEngine.UI.Text>().First(label => label.name.StartsWith("_currentLevel")).text) != null, "CloseButton"),
                OnTop(ScreenType.Base, "HqButton"),
                When(seen => true, "MailTerminal"),
                OnTop(ScreenType.MailScreen, "Letter"),
                OnTop(ScreenType.GetResourcePopup, "GetResourcePopup"),
                OnTop(ScreenType.MailScreen, "CloseButton"),
                OnTop(ScreenType.Base, "KnowledgeDatabaseTerminal"),
                OnTop(ScreenType.KnowledgeDatabase, "Select"),
                When(seen => user().KnowledgeBaseItems.Count == 1, "GetResourcePopup"));
            Assert.Equal("LEVEL 2", level);
        }

        // A new device (no shown letter): the launch shows the chest event's letter (MailPopup), whose Letter opens the
        // event chest; its OpenChest shows the chest, and its BuySoloChest opens it on the server (chestOpen answered): the
        // chest reveals itself, its row showing what it gave (200 of money 1), whose tap opens that money's information
        // with the user's count of it.
        [Fact]
        public void LaunchLetterOpensTheEventChest()
        {
            var seen = new List<object>();
            LocalFightStartTests.Run(storage =>
            {
                PlayerPrefs.DeleteKey(MailPopupController.PREFS_LETTER_SHOWN + "2");
                CommandsStreams.Main.Subscribe<GameCommandBase>("AuthServerBehaviour.sendCommand", command =>
                {
                    var answered = command.OnSuccess;
                    command.OnSuccess = reply =>
                    {
                        answered?.Invoke(reply);
                        seen.Add(command.CommandEvent + " answered");
                    };
                });
                // The user's count of the reward's money as its information opens.
                CommandsStreams.Main.Subscribe<ScreenType>(UIManager.EVENT_SCREEN_OPENED, type =>
                {
                    if (type == ScreenType.ResourceInfoPopup)
                    {
                        seen.Add("holds " + UserInfo.GetUserInfo().GetMoneyCount("1"));
                    }
                });
            }, new[] { "Letter", "OpenChest", "CloseButton", "BuySoloChest", "ShowInformationPopup" }, false, s => s.Contains("chestOpen answered")
                && Object.FindObjectOfType<ChestScreen>().GetComponent<Animator>().GetInteger("RewardState") == (int)ChestScreen.RewardState.ShowListWithOneReward
                && Object.FindObjectOfType<ChestScreen>().GetComponentsInChildren<UnityEngine.UI.Text>().Any(label => label.name == "Count" && label.text == "200") && s.Contains(ScreenType.ResourceInfoPopup)
                // The row's information shows that count.
                && Object.FindObjectOfType<global::UI.Screens.InfoPopup.ResourceInfoView>().GetComponentsInChildren<UnityEngine.UI.Text>()
                    .Any(label => s.Contains("holds " + label.text)), seen);

            Assert.Equal(new object[] { ScreenType.MailPopup, ScreenType.EventChest, ScreenType.ChestScreen, ScreenType.ChestScreen, ScreenType.ResourceInfoPopup },
                seen.Where(step => step is ScreenType).SkipWhile(step => !ScreenType.MailPopup.Equals(step)));
        }

        // A user without the ad chest (the drone's): on the central base a screen closes as for any user, and the Base
        // screen's next tap opens its screen (the drone has no chest to offer).
        [Fact]
        public void WithoutTheAdChestTheCentralBaseScreensClose()
        {
            string data = StandInServer.DataCopy();
            string user = Path.Combine(data, "user.json");
            File.WriteAllText(user, Regex.Replace(File.ReadAllText(user), "\"2\": \\{\\s*\"availableAt\"[^}]*\\},\\s*", ""));
            try
            {
                TapsOn(data,
                    First("TaskPanel"),
                    OnTop(ScreenType.Tasks, "CloseButton"),
                    OnTop(ScreenType.Base, "SettingsButton"),
                    OnTop(ScreenType.Settings, "CloseButton"),
                    OnTop(ScreenType.Base, "TaskPanel"),
                    When(seen => UIManager.GetTopScreen() == ScreenType.Tasks && UserInfo.GetUserInfo().Chests.Chests.All(chest => chest.Chest.Id != 2), "CloseButton"));
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        // The mail's letter with a money bonus (the data's 10 of money 1): a tap on its bonus's slot opens that money's
        // information.
        [Fact]
        public void LetterBonusSlotOpensItsMoneyInformation()
        {
            Taps(
                First("HqButton"),
                When(seen => true, "MailTerminal"),
                OnTop(ScreenType.MailScreen, "RewardSlotView"),
                When(seen => seen.Contains(ScreenType.ResourceInfoPopup), "CloseButton"));
        }

        // The task panel's list shows the user's unfinished task 1 with the players who have done it (taskInfo answered:
        // the data's Rival).
        [Fact]
        public void TaskRowShowsThePlayersWhoHaveDoneTheTask()
        {
            string[] players = null;
            Taps(
                First("TaskPanel"),
                When(seen => seen.Contains("taskInfo answered") && (players = Object.FindObjectsOfType<global::UI.Screens.Tasks.TaskInfoUserRow>()
                    .Select(row => row.GetComponentsInChildren<UnityEngine.UI.Text>().First(label => label.name == "_name").text).ToArray()) != null, "CloseButton"));
            Assert.Equal(new[] { "Rival" }, players);
        }
    }
}
