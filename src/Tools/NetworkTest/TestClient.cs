/*
 * Drives one automated game client for network testing. An EsrvClient connects on a new thread and
 * asks for either a PvP or a co-op fight, and the fight start data goes to a UNetClient, which
 * joins the battle. For co-op, the search result is handed to a second TestClient, the ally, which
 * connects and joins the same co-op. Update must be called regularly from outside, because it is
 * what pumps the UNetClient.
 */
using System.Threading;
using ServerSide.UserInfoComponents;

namespace Tools.NetworkTest
{
    public class TestClient
    {
        public static readonly string AUTH_URL = System.Environment.GetEnvironmentVariable("GAME_AUTH_URL") ?? "http://auth.game.example/proj/auth.php?format=js";

        private EsrvClient _esrvClient;
        private UNetClient _unetClient;
        private Thread _thread;

        private int _terrorId;
        private int _fightIndex;
        private TestClient _ally;

        public TestClient(string deviceId)
        {
            _esrvClient = new EsrvClient(AUTH_URL, deviceId);
            _unetClient = new UNetClient();
        }

        public void Run(int terrorId = -1, int fightIndex = 0, TestClient ally = null)
        {
            _terrorId = terrorId;
            _fightIndex = fightIndex;
            _ally = ally;

            // A negative terrorId chooses PvP, and zero or above starts a co-op search for that
            // terror and fight index; for example, Run(5, 1, other) searches co-op 5/1 and later
            // brings other into it through OnCoopSearch.
            _thread = terrorId < 0
                ? new Thread(() => _esrvClient.Connect(OnEsrvConnectPvp))
                : new Thread(() => _esrvClient.Connect(() => OnEsrvConnectCoop(terrorId, fightIndex)));

            _thread.Start();
        }

        private void Run(CoopInfo coopInfo)
        {
            _thread = new Thread(() => _esrvClient.Connect(() => OnEsrvConnectCoop(coopInfo)));
            _thread.Start();
        }

        public void Stop()
        {

        }

        public void Update()
        {
            _unetClient.Update();
        }

        private void OnEsrvConnectPvp()
        {
            _esrvClient.StartPvp(_unetClient.OnFightStart);
        }

        private void OnEsrvConnectCoop(int terrorId, int fightIndex)
        {
            _esrvClient.StartCoop(_unetClient.OnFightStart, OnCoopSearch, terrorId, fightIndex);
        }

        private void OnCoopSearch(CoopInfo coopInfo)
        {
            _ally.Run(coopInfo);
        }

        private void OnEsrvConnectCoop(CoopInfo coopInfo)
        {
            _esrvClient.StartCoop(_unetClient.OnFightStart, coopInfo);
        }
    }
}
