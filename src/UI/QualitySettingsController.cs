/*
 * Chooses one preset from a serialized, ordered list of custom quality presets, applies it to the
 * engine, and answers queries about it over the main command stream. Awake captures the screen
 * size and display DPI and picks a starting preset from a saved index, a saved benchmark FPS or a
 * default index. Only then does it register handlers for the request, step and query events. The
 * static getters send a request carrying a callback and return whatever the callback wrote, or a
 * default if no handler answered during the call. Charging-state changes from a battery watcher
 * switch the FPS target.
 */
using System;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using Assets.Scripts.Common;
using ServerSide;
using Yarx;
using GamePlay;
using Common;


namespace UI
{
    public class QualitySettingsController : Singleton<QualitySettingsController>
    {
        /// <summary>
        /// PlayerPrefs key holding the clamped index of the last applied preset; SetQualityAtStart
        /// reads -1 when nothing is saved.
        /// </summary>
        public const string QUALITY_LEVEL_PREFS_KEY = "CustomQualityLevel";

        public const string EVENT_UPDATE_QUALITY = "QualitySettingsController.updateQuality";
        public const string EVENT_SET_CUSTOM_QUALITY = "QualitySettingsController.setCustomQuality";
        public const string EVENT_SET_PREV_QUALITY = "QualitySettingsController.setPrevQuality";
        public const string EVENT_SET_NEXT_QUALITY = "QualitySettingsController.setNextQuality";
        public const string EVENT_QUALITY_SETTINGS_UPDATED = "QualitySettingsController.updateQualitySettings";
        public const string EVENT_GET_QUALITY_SETTINGS = "QualitySettingsController.getQualitySettings";
        public const string EVENT_GET_QUALITY_LEVEL = "QualitySettingsController.getQualityLevel";
        public const string EVENT_GET_ULTRA_LEVEL = "QualitySettingsController.getUltraLevel";
        public const string EVENT_GET_RESOLUTION = "QualitySettingsController.getResolution";
        public const string EVENT_GET_IMAGE_EFFECT_STATE = "QualitySettingsController.getImageEffectState";
        public const string EVENT_GET_OUTLINE_STATE = "QualitySettingsController.getOutlineState";
        public const string EVENT_SCREEN_RESOLUTION_UPDATED = "QualitySettingsController.screenResolutionUpdated";
        public const string EVENT_UPDATE = "QualitySettingsController.Update";

        #region Resolution

        private CompositeDisposable _subscriptions;
        private CustomQualitySetting _currentQualitySettings;
        private BatteryChargingWatcher _batteryChargingWatcher;

        private const int DOWNSCALE_FACTOR = 2;
        /// <summary>
        /// Half resolution is the deepest downscale allowed: 1f / 2 gives 0.5, which
        /// GetDownscaleMultiplicator uses as its floor.
        /// </summary>
        private const float DOWNSCALE_MULTIPLICATOR = 1f / DOWNSCALE_FACTOR;

        /// <summary>
        /// Screen size captured once in Awake; resolution answers scale from this value, not from
        /// the current Screen size.
        /// </summary>
        private static Vector2 _defaultResolution;




        /// <summary>
        /// Ordered so a higher index is a higher level: the last index is reported as ultra, the
        /// step commands move one index, and benchmark selection keeps the last passing entry.
        /// </summary>
        [SerializeField, UsedImplicitly] CustomQualitySetting[] _sortedQualitySettingses;

        [UsedImplicitly, SerializeField, Tooltip("index (from 0) in SortedQualitySettingses QualitySettingses")]
        int _defaultLevelQuality = 2;

        /// <summary>
        /// Mean of the display's horizontal and vertical DPI, captured once in Awake and compared
        /// with each preset's MinimalDownscalableDPI.
        /// </summary>
        private static float _defaultDPI;

        public static Vector2 GetResolution(bool canDownscale)
        {
            // Stays _defaultResolution unless a handler invokes the callback before OnNext
            // returns, as OnGetResolution does once this controller has subscribed.
            var result = _defaultResolution;

            CommandsStreams.Main.OnNext<Action<Vector2>, bool>(EVENT_GET_RESOLUTION, resolution =>
            {
                result = resolution;
            }, canDownscale);

            return result;
        }
        #endregion

        #region ImageEffect

        public static bool IsImageEffectActive()
        {
            // Returned as true when no handler answers the request.
            bool result = true;
            CommandsStreams.Main.OnNext<Action<bool>>(EVENT_GET_IMAGE_EFFECT_STATE, state => 
            {
                result = state;
            });

            return result;
        }

        #endregion

        #region Outline

        public static bool IsBestOultineEnabled()
        {
            // Returned as true when no handler answers the request.
            bool result = true;
            CommandsStreams.Main.OnNext<Action<bool>>(EVENT_GET_OUTLINE_STATE, state => 
            {
                result = state;
            });

            return result;
        }

        #endregion

        public static float GetGameDPI()
        {
            return _defaultDPI;
        }

        public static int GetUltraQualityLevel()
        {
            // 3 is returned only when no handler answers; GetUltraLevel otherwise reports the last
            // preset index.
            var ultraQualityLevel = 3;
            CommandsStreams.Main.OnNext<Action<int>>(EVENT_GET_ULTRA_LEVEL, ultraLevel =>
            {
                ultraQualityLevel = ultraLevel;
            });

            return ultraQualityLevel;
        }

        public static CustomQualitySetting GetQualitySettings()
        {
            // Stays null when no handler answers.
            CustomQualitySetting result = null;
            CommandsStreams.Main.OnNext<Action<CustomQualitySetting>>(EVENT_GET_QUALITY_SETTINGS, settings => 
            {
                result = settings;
            });

            return result;
        }

        public static int GetQualityLevel()
        {
            // Falls back to the engine's current quality level when no handler answers.
            var qualityLevel = QualitySettings.GetQualityLevel();
            CommandsStreams.Main.OnNext<Action<int>>(EVENT_GET_QUALITY_LEVEL, level => 
            {
                qualityLevel = level;
            });

            return qualityLevel;
        }

        protected override void Awake()
        {
            base.Awake();

            // Screen size and DPI are captured before the starting preset is applied and before
            // any resolution request can be answered.
            _defaultResolution = GetDefaultResolution();
            _defaultDPI = GetDefaultDPI();

            _batteryChargingWatcher = new BatteryChargingWatcher();

            // Runs before the subscriptions below exist, so requests sent while the starting
            // preset is applied, for example by listeners of the settings-updated event, get no
            // answer from this instance and receive the getters' defaults.
            SetQualityAtStart();

            // Every subscription, the charging watcher included, goes into one composite that
            // OnDestroy disposes.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(EVENT_GET_QUALITY_SETTINGS, (Action<CustomQualitySetting> _) => OnGetQualitySettings(_)),

                CommandsStreams.Main.Subscribe(EVENT_GET_RESOLUTION, (Action<Vector2> _, bool __) => OnGetResolution(_, __)),

                CommandsStreams.Main.Subscribe(EVENT_UPDATE_QUALITY, (int _) => UpdateQualityByFPS(_)),

                CommandsStreams.Main.Subscribe(EVENT_SET_PREV_QUALITY, TrySetPrevQuality),

                CommandsStreams.Main.Subscribe(EVENT_SET_NEXT_QUALITY, TrySetNextQuality),

                CommandsStreams.Main.Subscribe(EVENT_SET_CUSTOM_QUALITY, (int _) => SetCustomQuality(_)),

                CommandsStreams.Main.Subscribe(EVENT_GET_QUALITY_LEVEL, (Action<int> _) => GetCurrentQuaityLevel(_)),

                CommandsStreams.Main.Subscribe(EVENT_GET_ULTRA_LEVEL, (Action<int> _) => GetUltraLevel(_)),

                CommandsStreams.Main.Subscribe(EVENT_GET_IMAGE_EFFECT_STATE, (Action<bool> callback) =>  OnGetImageEffectState(callback)),

                CommandsStreams.Main.Subscribe(EVENT_GET_OUTLINE_STATE, (Action<bool> callback) => OnGetOutlineState(callback)),

                _batteryChargingWatcher.IsCharging.Subscribe(OnChargingStateChanged)
            };
        }

        private void SetQualityAtStart()
        {
            var runtimeQualityLevel = PlayerPrefs.GetInt(QUALITY_LEVEL_PREFS_KEY, -1);

            // A saved index past the end, e.g. 6 with five presets, is cut to 4 and the FPS target
            // is set to maximum; any other value calls RestoreFps instead.
            if (runtimeQualityLevel > _sortedQualitySettingses.Length - 1)
            {
                runtimeQualityLevel = _sortedQualitySettingses.Length - 1;
                UI.Screens.Settings.FpsTargetManager.SetFps(UI.Screens.Settings.FpsTargetManager.FpsLevel.FpsMax);
            }
            else
            {
                UI.Screens.Settings.FpsTargetManager.RestoreFps();
            }

            // Priority: a saved index wins, then a saved benchmark FPS. Only when neither exists
            // is the serialized default index applied and recorded as BENCHMARKED_LEVEL.
            var defined = runtimeQualityLevel != -1;

            if (defined)
            {
                SetCustomQuality(runtimeQualityLevel);
            }
            else if (PlayerPrefs.HasKey("BENCHMARKED_FPS"))
            {
                UpdateQualityByFPS(PlayerPrefs.GetInt("BENCHMARKED_FPS"));
            }
            else
            {
                PlayerPrefs.SetInt("BENCHMARKED_LEVEL", _defaultLevelQuality);
                SetCustomQuality(_defaultLevelQuality);
            }
        }

        private void GetUltraLevel(Action<int> setUltraLevel)
        {
            // Ultra is the highest index in the preset list.
            setUltraLevel(_sortedQualitySettingses.Length - 1);
        }

        private void GetCurrentQuaityLevel(Action<int> setQualityLevel)
        {
            var currentIndex = Utils.IndexOf(_sortedQualitySettingses, _currentQualitySettings);

            setQualityLevel(currentIndex);
        }

        private void SetCustomQuality(int qualityLevel)
        {
            // The clamp covers both ends: with five presets, 5 becomes 4 and -1 becomes 0. The
            // clamped index, not the requested one, is saved.
            var clamped = Mathf.Clamp(qualityLevel, 0, _sortedQualitySettingses.Length - 1);

            _currentQualitySettings = _sortedQualitySettingses[clamped];
            ApplyCustomQualitySettings(_currentQualitySettings);

            PlayerPrefs.SetInt(QUALITY_LEVEL_PREFS_KEY, clamped);
        }

        private void TrySetNextQuality()
        {
            var index = Utils.IndexOf(_sortedQualitySettingses, _currentQualitySettings);
            // Relies on SetCustomQuality's clamp, so stepping past the top reapplies the top
            // preset.
            SetCustomQuality(index + 1);
        }

        private void TrySetPrevQuality()
        {
            var index = Utils.IndexOf(_sortedQualitySettingses, _currentQualitySettings);
            // Relies on the same clamp, so stepping below 0 reapplies the first preset.
            SetCustomQuality(index - 1);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        #region Resolution

        private void OnGetQualitySettings(Action<CustomQualitySetting> callback)
        {
            callback.Invoke(_currentQualitySettings);
        }

        private Vector2 GetDefaultResolution()
        {
            return new Vector2(Screen.width, Screen.height);
        }

        private void OnGetResolution(Action<Vector2> setResolution, bool canDownscale)
        {
            // Downscaling needs all three conditions: a downscalable preset, a display at least as
            // dense as the preset's MinimalDownscalableDPI, and the caller's permission. Otherwise
            // the captured default size is returned unchanged.
            if (_currentQualitySettings.IsDownscalable &&
                _defaultDPI >= _currentQualitySettings.MinimalDownscalableDPI &&
                canDownscale)
            {
                setResolution(_defaultResolution * GetDownscaleMultiplicator(_defaultResolution));
            }
            else
            {
                setResolution(_defaultResolution);
            }
        }

        private float GetDownscaleMultiplicator(Vector2 resolution)
        {
            // Per-axis ratio of the preset's minimum size to the given size. The larger ratio wins
            // so neither axis falls below the minimum, and 0.5 is the floor. Example: minimum
            // 960x540 on 2560x1440 gives 0.375 on both axes, raised to 0.5, so the answer is
            // 1280x720.
            var curDownscale = new Vector2(_currentQualitySettings.MinResolution.x / resolution.x,
                _currentQualitySettings.MinResolution.y / resolution.y);
            return Mathf.Max(Mathf.Max(curDownscale.x, curDownscale.y), DOWNSCALE_MULTIPLICATOR);
        }

        #endregion

        #region Outline
         
        private void OnGetOutlineState(Action<bool> callback)
        {
            callback.Invoke(_currentQualitySettings.EnableBestOutline);
        }

        #endregion

        #region ImageEffect
        
        private void OnGetImageEffectState(Action<bool> callback)
        {
            callback.Invoke(_currentQualitySettings.EnableImageEffect);
        }

        #endregion

        private float GetDefaultDPI()
        {
            float dpi;
            // Reads Android DisplayMetrics of the current activity's default display through JNI
            // calls.
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject DM = new AndroidJavaObject("android.util.DisplayMetrics");

            activity.Call<AndroidJavaObject>("getWindowManager")
                    .Call<AndroidJavaObject>("getDefaultDisplay")
                    .Call("getMetrics", DM);

            // Averages both axes: xdpi 400 and ydpi 402 give 401.
            dpi = DM.Get<float>("xdpi") + DM.Get<float>("ydpi");
            dpi *= 0.5f;

            return dpi;
        }

        private void UpdateQualityByFPS(int benchmarkedFPS)
        {
            _currentQualitySettings = GetBestQualitySettings(benchmarkedFPS);
            // The chosen preset's index goes through SetCustomQuality, which applies and saves it,
            // and is also recorded as BENCHMARKED_LEVEL.
            var lvlQuality = Utils.IndexOf(_sortedQualitySettingses, _currentQualitySettings);
            SetCustomQuality(lvlQuality);
            PlayerPrefs.SetInt("BENCHMARKED_LEVEL", lvlQuality);
        }

        private void ApplyCustomQualitySettings(CustomQualitySetting qualitySettings)
        {
            // Engine quality levels are matched by name. A negative index from the lookup is
            // raised to 0 by Mathf.Max, selecting the first engine level.
            var levelIndex = Utils.IndexOf(QualitySettings.names, qualitySettings.QualityLevelName);
            Debug.Log((Utils.F("Set {0} quality level.", levelIndex)));
            QualitySettings.SetQualityLevel(Mathf.Max(levelIndex, 0));
            Shader.globalMaximumLOD = qualitySettings.GlobalShaderLOD;
            Physics.defaultSolverIterations = qualitySettings.SolverIterations;

            // The texture pool is cleared after the engine settings change; listeners are then
            // told the settings changed, and the outline effect is switched to match the preset.
            Singleton<TexturesPool>.Instance.Clear(false);

            CommandsStreams.Main.OnNext(EVENT_QUALITY_SETTINGS_UPDATED);
            CommandsStreams.Main.OnNext("OutlineEffect.SwitchOutline", qualitySettings.EnableBestOutline);
        }
        private CustomQualitySetting GetBestQualitySettings(int benchmarkedFPS)
        {
            CustomQualitySetting bestQualitySettings = null;
            foreach (var currQualitySettings in _sortedQualitySettingses)
            {
                // Strict comparison, keeping the last passing entry: with thresholds 0, 25, 40,
                // 55, a benchmark of 40 picks index 1. If no threshold is below the benchmark,
                // null is returned.
                if (currQualitySettings.MinimalBenchmarkedFPS < benchmarkedFPS)
                    bestQualitySettings = currQualitySettings;
            }

            return bestQualitySettings;
        }

        private void OnChargingStateChanged(bool isCharging)
        {
            // While charging, the FPS target is raised temporarily; unplugging calls RevertFps.
            if (isCharging)
                UI.Screens.Settings.FpsTargetManager.SetMaxFpsTemporarily();
            else
                UI.Screens.Settings.FpsTargetManager.RevertFps();
        }
    }
}
