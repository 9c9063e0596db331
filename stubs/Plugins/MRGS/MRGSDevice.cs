// Stand-in for the MRGS SDK's MRGSDevice: the device's model and open UDID.
using UnityEngine;

namespace MRGS
{
    public class MRGSDevice
    {
        public interface IMRGSUDIDDelegate
        {
            void onOpenUDIDReceived(string uuid);
        }

        private static MRGSDevice _instance;

        public static MRGSDevice getInstance()
        {
            return _instance ?? (_instance = new MRGSDevice());
        }

        public string GetModel()
        {
            // A fixed text here, while the SDK reports the device's actual model.
            return "Stand-in device";
        }

        public void getOpenUDID(IMRGSUDIDDelegate udidDelegate)
        {
            udidDelegate.onOpenUDIDReceived(SystemInfo.deviceUniqueIdentifier);
        }
    }
}
