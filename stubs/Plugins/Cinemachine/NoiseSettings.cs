// Stand-in for Cinemachine's NoiseSettings: a noise profile asset.
using UnityEngine;

namespace Cinemachine
{
    public class NoiseSettings : ScriptableObject
    {
    }
}
