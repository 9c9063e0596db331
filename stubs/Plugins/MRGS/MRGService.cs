// Stand-in for the MRGS SDK's MRGService: keeps what init is handed and whether the service runs; sends nothing.
namespace MRGS
{
    public class MRGService
    {
        private static MRGService _instance;

        public static MRGService getInstance()
        {
            return _instance ?? (_instance = new MRGService());
        }

        public IMRGSServerDataDelegate ServerDataDelegate { get; private set; }
        public string AppId { get; private set; }
        public string Secret { get; private set; }
        public bool IsStarted { get; private set; }

        public void init(IMRGSServerDataDelegate serverDataDelegate, string appId, string secret)
        {
            ServerDataDelegate = serverDataDelegate;
            AppId = appId;
            Secret = secret;
        }

        public void onStart()
        {
            IsStarted = true;
        }

        public void onStop()
        {
            IsStarted = false;
        }
    }
}
