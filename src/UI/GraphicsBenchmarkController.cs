/*
 * Measures frame rate in the first mission to choose a graphics quality level, then keeps lowering
 * quality while frame rate stays low. When the first mission scene loads it applies a default
 * quality and waits until the HUD leaves the cut-scene state. It then samples FPS in short
 * windows, saves a bounded average under a player-prefs key and sends that average to the quality
 * controller. A follow-up coroutine keeps a rolling window of samples and steps quality down
 * whenever the average drops below a threshold, stopping once level 0 is reached. Game over halts
 * both coroutines, and unloading the first mission scene destroys the object.
 */
using System;
using System.Collections;
using System.Linq;
using Network;
using UI.Screens.FightPrepare;
using UnityEngine;
using UnityEngine.SceneManagement;
using Yarx;
using Assets.Scripts.Common;

namespace UI
{
    public class GraphicsBenchmarkController : MonoBehaviour
    {
        public const string BENCHMARKED_FPS_KEY = "BENCHMARKED_FPS";
        public const string BENCHMARKED_LEVEL_KEY = "BENCHMARKED_LEVEL";

        [SerializeField] private FpsStatisticsSettings
            _statisticsSettings;

        public int DefaultLevel = 2;

        [SerializeField]
        private float _firstBenchmarkTime = 5f;

        [SerializeField]
        private int _averageFpsCalculationTime = 5;

        [SerializeField] private float _minFpsCalculationDuration = 0.5f;
        [SerializeField] private int _lowFpsThreshold = 30;
        private string _firstMissionSceneName;

        /// <summary>
        /// Starts as CutScene, so the benchmark waits until a HUD state change reports some other
        /// state.
        /// </summary>
        private HudStateData.HudState _hudState = HudStateData.HudState.CutScene;
        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChanged),
                CommandsStreams.Main.Subscribe<GameOverData>("Connector.gameOver", OnGameOver)
            };
            _firstMissionSceneName = FirstMission.Get().GetScene(0);
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            // Survives scene loads, so it still sees the first mission scene load and unload after
            // being created in another scene.
            DontDestroyOnLoad(this);
        }

        private void OnGameOver(GameOverData gameOverData)
        {
            Utils.SampleTime("Benchmark stoped.");
            StopAllCoroutines();
        }

        private void OnHudStateChanged(HudStateData hudStateData)
        {
            _hudState = hudStateData.State;
        }

        private void OnSceneUnloaded(Scene scene)
        {
            if (scene.name == _firstMissionSceneName)
            {
                Debug.Log("First mission scene unloaded! Destroying benchmark prefab...");
                // Restores the 30 fps target that the benchmark raised to 60.
                Application.targetFrameRate = 30;
                Destroy(gameObject);
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode sceneMode)
        {
            if (scene.name == _firstMissionSceneName)
            {
                Utils.SampleTime("First mission scene loaded. Starting Benchmark...");
                CommandsStreams.Main.OnNext("QualitySettingsController.setCustomQuality", DefaultLevel);
                Application.targetFrameRate = 60;
                StartCoroutine(StartBenchmark());
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            Application.targetFrameRate = 30;
        }

        private IEnumerator StartBenchmark()
        {
            while (_hudState == HudStateData.HudState.CutScene)
            {
                yield return null;
            }

            // Number of sampling windows. With the defaults, 5 / 0.5 gives 10 windows of half a
            // second each.
            var fpsPointsCount = (int) (_firstBenchmarkTime / _minFpsCalculationDuration);
            var fpsPoints = new int[fpsPointsCount];
            var fpsWatcher = new FPSWatcher();
            for (var i = 0; i < fpsPoints.Length; i++)
            {
                fpsWatcher.Start();
                // Waits in real time, so time scaling doesn't stretch the sampling windows.
                yield return new WaitForSecondsRealtime(_minFpsCalculationDuration);
                fpsWatcher.Stop();
                fpsPoints[i] = fpsWatcher.FPS;
            }

            var resultFps = (int) GetBoundedAverage(_statisticsSettings, fpsPoints);
            PlayerPrefs.SetInt(BENCHMARKED_FPS_KEY, resultFps);
            CommandsStreams.Main.OnNext("QualitySettingsController.updateQuality", resultFps);
            Application.targetFrameRate = 60;
            Utils.SampleTime(Utils.F("First Benchmark Results : FPS = {0}.", resultFps));

            StartCoroutine(CheckAverageFpsAndDecreaseQualityIfNeed());
        }

        /// <summary>
        /// Averages FPS samples and drops outliers only when the spread is large. If max - min is
        /// within MaxAllowedFpsRange, the plain average is returned. Otherwise only samples between
        /// min × LowBound and max × HighBound are averaged, and if fewer than
        /// MinValidBoundedElements remain, the plain average is used instead. Example with LowBound
        /// 1.5 and HighBound 1: for {20, 58, 60, 60} the bounds are 30..60, so the result is (58 +
        /// 60 + 60) / 3 ≈ 59.3.
        /// </summary>
        private double GetBoundedAverage(FpsStatisticsSettings settings, int[] fps)
        {
            var max = fps.Max();
            var min = fps.Min();
            var range = max - min;

            if (range <= settings.MaxAllowedFpsRange)
            {
                return fps.Average();
            }

            var lowBound = min * settings.LowBound;
            var highBound = max * settings.HighBound;
            var count = 0;
            var boundedSum = 0f;
            for (int i = 0; i < fps.Length; i++)
            {
                int value = fps[i];
                if (value >= lowBound && value <= highBound)
                {
                    boundedSum += value;
                    count++;
                }
            }

            if (count < settings.MinValidBoundedElements)
            {
                return fps.Average();
            }

            return boundedSum / count;
        }

        private IEnumerator CheckAverageFpsAndDecreaseQualityIfNeed()
        {
            var fpsWatcher = new FPSWatcher();
            var index = 0;
            var fpsPointsCount = (int) (_averageFpsCalculationTime / _minFpsCalculationDuration);
            // Pre-filled with 60 so that a few early low samples can't trigger a drop on their
            // own. With the defaults it holds 5 / 0.5 = 10 samples.
            var lastFps = new int[fpsPointsCount].Fill(60);
            // Unlike the first pass, this waits in scaled game time.
            var waitFpsCalculation = new WaitForSeconds(_minFpsCalculationDuration);

            while (true)
            {
                fpsWatcher.Start();
                yield return waitFpsCalculation;
                fpsWatcher.Stop();
                // Pre-increment puts the first sample in slot 1. The index wraps modulo the window
                // length, so each new sample overwrites the oldest one.
                lastFps[++index % lastFps.Length] = fpsWatcher.FPS;
                var averageFps = GetBoundedAverage(_statisticsSettings, lastFps);
                if (averageFps < _lowFpsThreshold)
                {
                    Utils.SampleTime(Utils.F("Try set lower quality. Average FPS = {0}", averageFps));
                    CommandsStreams.Main.OnNext("QualitySettingsController.setPrevQuality");
                    Application.targetFrameRate = 60;
                    // Refilled with 60 so the new quality level starts with a fresh window before
                    // it can be judged.
                    lastFps.Fill(60);
                    if (QualitySettingsController.GetQualityLevel() == 0)
                    {
                        Utils.SampleTime("The lowest quality setted. Break benchmark.");
                        break;
                    }
                }
            }
        }
    }
}
