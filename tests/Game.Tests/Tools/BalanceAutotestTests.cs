using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Balance;
using Example;
using Game.Tests.Start;
using ServerSide;
using ServerSide.Time;
using UnityEngine;
using Xunit;

namespace Game.Tests.Tools
{
    public class BalanceAutotestTests
    {
        // The balance autotest's scene as example/ makes it, against the stand-in server: once signed in, the tool
        // plays its settings' games of the server's mission to the end and logs their statistics.
        [Fact]
        public void ToolPlaysItsGamesToTheEndAndLogsTheirStatistics()
        {
            EngineLoop.Reset();
            CommandsStreams.ResetChans();
            var standIn = new StandInServer();
            var messages = new List<string>();
            var errors = new List<string>();
            Application.LogCallback log = (message, stackTrace, type) =>
            {
                messages.Add(message);
                if (type == LogType.Error || type == LogType.Exception)
                {
                    errors.Add(message);
                }
            };
            Application.logMessageReceived += log;
            try
            {
                ToolScenes.Start(typeof(BalanceAutotestTool));
                var watch = Stopwatch.StartNew();
                while (watch.Elapsed < TimeSpan.FromSeconds(30) && !messages.Contains("Balance autotest finished"))
                {
                    EngineLoop.RunFrame();
                    Thread.Sleep(5);
                }

                Assert.False(BalanceAutotestTool.IsActive);
                // Three games, each won by the tool's player bot once the mission's one enemy is dead.
                Assert.Contains(messages, message => message.StartsWith("<color=green>Games statistics: wins 3, loses 0, timeouted 0,"));
                Assert.Empty(errors);
            }
            finally
            {
                Application.logMessageReceived -= log;
                GameTime.Instance.SetTimeEngine(new UnityTime());
                StartTests.Stop(standIn);
            }
        }
    }
}
