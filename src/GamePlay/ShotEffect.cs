/*
 * Holds the hit-effect data for a shot, asks the effects preloader to load the common, armor and
 * crit prefabs on Awake, and caps how many effects one shot may show.
 */
using ServerData;
using UnityEngine;

namespace GamePlay
{
    public class ShotEffect : MonoBehaviour
    {
        public ShotEffectData Data;
        [Tooltip("Zero or less - infinite."), SerializeField]
        private int _maxEffectsPerShot;

        private int _lastShotEffectsCount;
        private int _lastBulletCounter = -1;

        public void Awake()
        {
            Preload(FxSettings.Entry.SurfaceTypesE.common);
            Preload(FxSettings.Entry.SurfaceTypesE.armor);
            Preload(FxSettings.Entry.SurfaceTypesE.crit);
        }

        public bool CanSpawn
        {
            get
            {
                return _maxEffectsPerShot <= 0 || _lastShotEffectsCount < _maxEffectsPerShot;
            }
        }

        private void Preload(FxSettings.Entry.SurfaceTypesE surfaceType)
        {
            var path = GetEffectPrefab(surfaceType);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // Paths that are empty, or empty because Data is unset, are skipped before the
            // request.
            CommandsStreams.Main.OnNext("effectsPreloader.PreloadEffect", path);
        }

        public string GetEffectPrefab(FxSettings.Entry.SurfaceTypesE surfaceType)
        {
            return Data == null ? string.Empty : Data.GetPath(surfaceType);
        }

        public void OnEffectShown(int bulletCounter)
        {
            // A new bullet counter starts a fresh tally: with _maxEffectsPerShot 2, two calls for
            // bullet 7 make CanSpawn false, and the first call for bullet 8 resets the count to 0
            // and then raises it to 1.
            if (_lastBulletCounter != bulletCounter)
            {
                _lastBulletCounter = bulletCounter;
                _lastShotEffectsCount = 0;
            }

            _lastShotEffectsCount++;
        }
    }
}
