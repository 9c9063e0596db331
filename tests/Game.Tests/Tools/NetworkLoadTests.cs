/*
 * Runs the HTTP and socket endpoints in-process and starts the built program as a child dotnet
 * process on the network-test scene. It then counts regex matches in the endpoints' captured
 * console output. The console is swapped for a synchronized writer, so the polling loop can read
 * it while the endpoints write. Ports, processes and the console are all restored in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GameServer;
using Xunit;

namespace Game.Tests.Tools
{
    public class NetworkLoadTests
    {
        // The network load test as it is run: the program's tool scene with "--count 2 --delay 1" against the stand-in
        // server, whose console shows each client's auth and its PvP search, and no third client a second later.
        [Fact]
        public void TwoClientsSignInAndSearchForPvp()
        {
            int httpPort = StandInServer.FreePort();
            int socketPort = StandInServer.FreePort();
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            // The HTTP endpoint is given the socket port as well as its own.
            var http = new HttpEndpoint(httpPort, socketPort, data);
            var socket = new SocketEndpoint(socketPort, Path.Combine(data, "user.json"));
            var console = Console.Out;
            var serverLog = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(serverLog));
            http.Start();
            socket.Start();
            var start = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "-scene", "Tools.NetworkTest.TestClientController", "--count", "2", "--delay", "1" },
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Points the client's auth URL at the HTTP endpoint's free port on the loopback
            // address.
            start.Environment["GAME_AUTH_URL"] = "http://127.0.0.1:" + httpPort + "/proj/auth.php?format=js";
            var program = Process.Start(start);
            // Both redirected streams are drained asynchronously, so a full pipe can't stall the
            // child.
            program.BeginOutputReadLine();
            program.BeginErrorReadLine();
            Func<string, int> count = pattern => Regex.Matches(serverLog.ToString(), pattern).Count;
            try
            {
                var watch = Stopwatch.StartNew();
                // Stops waiting after 30 seconds, once two PvP searches are logged, or when the
                // child exits, whichever comes first.
                while (watch.Elapsed < TimeSpan.FromSeconds(30) && count("socket: pvpSearch") < 2 && !program.HasExited)
                {
                    Thread.Sleep(100);
                }
                // The extra 1.5 seconds is longer than the one-second delay, so a third client
                // would have time to show up and break the exact counts below.
                Thread.Sleep(1500);
            }
            finally
            {
                // Kill(true) ends the whole process tree.
                program.Kill(true);
                program.WaitForExit();
                http.Stop();
                socket.Stop();
                Console.SetOut(console);
            }

            Assert.Equal(2, count("auth request, action login"));
            // The pattern needs each auth answer to end in "rs true", not just any auth line.
            Assert.Equal(2, count("socket: auth sq=auth;0 .*: rs true"));
            Assert.Equal(2, count("socket: pvpSearch sq=pvpSearch;0"));
        }
    }
}
