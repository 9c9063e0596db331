// Stand-in for the headphones detector plugin's receiver: the device volume, as a test sets it.
namespace HeadphonesDetectorPlugin
{
    public class HeadphonesStateReceiver
    {
        public int DeviceVolume { get; set; }

        public int GetDeviceVolume()
        {
            return DeviceVolume;
        }
    }
}
