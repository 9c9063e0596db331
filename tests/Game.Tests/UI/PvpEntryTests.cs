using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Assets.Scripts.Common;
using Example;
using UI.Screens.BaseMission;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.UI
{
    public class PvpEntryTests
    {
        // Runs frames until `done`, for at most 30 s.
        static void RunUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(30) && !done())
            {
                EngineLoop.RunFrame();
                Thread.Sleep(5);
            }
        }

        // A tap on the shown button of that name, as the example's console gives it.
        static void Click(string name)
        {
            UnityEngine.Object.FindObjectsOfType<Button>().Single(button => button.name == name && button.isActiveAndEnabled).onClick.Invoke();
        }

        // The start (example/) against the stand-in server until the Base screen; its globe button opens the globe
        // screen, and there the league button asks for the PvP prepare screen with the PvP fight picked for the user.
        [Fact]
        public void LeagueButtonOverTheGlobeOpensPvpPrepare()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var standIn = new StandInServer();
            object pvpContext = null;
            try
            {
                StartObjects.LoadFirstScene();
                RunUntil(() => SceneManager.GetActiveScene().name == "Base" && UIManager.GetTopScreen() == ScreenType.Base);
                CommandsStreams.Main.Subscribe<ScreenType, bool, object>(UIManager.EVENT_OPEN_SCREEN_WITH_CONTEXT, (type, hidePrev, context) =>
                {
                    if (type == ScreenType.MissionPrepare)
                    {
                        pvpContext = context;
                    }
                });

                Click("GlobeButton");
                RunUntil(() => UIManager.GetTopScreen() == ScreenType.GlobeScreen);
                Click("LeagueButton");

                Assert.NotNull(pvpContext);
                Assert.NotNull(pvpContext.GetFromContext<PvpMatchingHelper>().PvpFight);
            }
            finally
            {
                StartObjects.Stop();
                var auth = UnityEngine.Object.FindObjectOfType<AuthServerBehaviour>();
                if (auth != null)
                {
                    UnityEngine.Object.Destroy(auth.gameObject);
                    EngineLoop.RunFrame();
                }
                standIn.Dispose();
                EngineLoop.Reset();
            }
        }
    }
}
