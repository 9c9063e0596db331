using Network;
using ServerData;
using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// On a unit: a killing headshot blows its head off, hiding the head and showing the blast.
    /// </summary>
    public class HeadBlowEffect : MonoBehaviour
    {
        public const string EVENT_EXPLODE = "HeadBlowEffect.Explode";

        [SerializeField]
        private GameObject _head;

        [SerializeField]
        private GameObject _effectPrefab;

        public static bool IsHeadshot(HpData data, Storage storage)
        {
            return data.HeadShot;
        }

        /// <summary>
        /// Returns whether the head was blown off by this hit.
        /// </summary>
        public bool TryBlowHead(HpData data)
        {
            if (data.Health > 0 || !IsHeadshot(data, Storage.GetStorage()))
            {
                return false;
            }

            if (_head != null)
            {
                _head.SetActive(false);
            }

            if (_effectPrefab != null)
            {
                var position = _head != null ? _head.transform.position : transform.position;
                EffectQueue.EnqueEffect(_effectPrefab, position, effect => { });
            }

            CommandsStreams.Main.OnNext(EVENT_EXPLODE, data);
            return true;
        }
    }
}
