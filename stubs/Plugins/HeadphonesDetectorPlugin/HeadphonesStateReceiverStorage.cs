// Stand-in for the headphones detector plugin's receiver storage: hands out the one receiver.
namespace HeadphonesDetectorPlugin
{
    public static class HeadphonesStateReceiverStorage
    {
        private static HeadphonesStateReceiver _receiver;

        public static HeadphonesStateReceiver GetReceiver()
        {
            return _receiver ?? (_receiver = new HeadphonesStateReceiver());
        }
    }
}
