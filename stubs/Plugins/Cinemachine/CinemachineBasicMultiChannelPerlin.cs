// Stand-in for Cinemachine's CinemachineBasicMultiChannelPerlin: holds the noise profile set on it; shakes nothing.
namespace Cinemachine
{
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;
    }
}
