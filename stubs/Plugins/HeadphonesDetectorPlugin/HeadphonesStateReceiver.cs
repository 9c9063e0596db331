// Stand-in for the headphones detector plugin's receiver: the device volume reads 0.
namespace HeadphonesDetectorPlugin
{
    public class HeadphonesStateReceiver
    {
        public int GetDeviceVolume()
        {
            return 0;
        }
    }
}
