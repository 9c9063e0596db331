// Stand-in for the MRGS SDK's IMRGSServerDataDelegate: told when the service's server data has loaded.
namespace MRGS
{
    public interface IMRGSServerDataDelegate
    {
        void loadServerDataDidFinished(string jsonString);
    }
}
