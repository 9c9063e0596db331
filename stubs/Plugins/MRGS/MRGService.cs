// Stand-in for the MRGS SDK's MRGService: starts and stops nothing; sends nothing.
namespace MRGS
{
    public class MRGService
    {
        private static MRGService _instance;

        public static MRGService getInstance()
        {
            return _instance ?? (_instance = new MRGService());
        }

        public void init(IMRGSServerDataDelegate serverDataDelegate, string appId, string secret)
        {
        }

        public void onStart()
        {
        }

        public void onStop()
        {
        }
    }
}
