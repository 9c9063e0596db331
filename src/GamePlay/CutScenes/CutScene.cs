/*
 * Holds the settings for one cut scene: camera holder, camera curves, start delay, story id,
 * animators and directors. It also announces the cut scene when its wave arrives. On enable it
 * freezes its own animation and subscribes to game start and wave-finished messages. A game start
 * for a different fight disables the component, which drops both subscriptions. A wave id equal to
 * WaveIndex, outside a Mine PvE mission, publishes this object on EVENT_START_CUT_SCENE.
 * CutScenePlayer receives it, reads the settings and toggles animation through EnableAnimators.
 */
using Network;
using ServerData;
using UnityEngine;
using UnityEngine.Playables;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay.CutScenes
{
public class CutScene : MonoBehaviour
{
    public const string EVENT_START_CUT_SCENE = "CutScene.eventStartCutScene";

    [SerializeField] private Transform _cutSceneCameraHolder;
    [SerializeField] private AnimationCurve _moveCameraToCutSceneCurve;
    [SerializeField] private AnimationCurve _moveCameraToGameCurve;

    [HideInInspector] public int FightIndex;
    [HideInInspector] public int WaveIndex;
    [SerializeField] private float _startGameDelay = 0.3f;

    [SerializeField] private string _startTutorialAfter;

    [SerializeField] private Animator[] _animators;
    [SerializeField] private PlayableDirector[] _directors;

    private CompositeDisposable _subscriptions;
    private Animator _cameraAnimator;

    public Transform CutSceneCameraHolder { get { return _cutSceneCameraHolder; } }
    public AnimationCurve MoveCameraToCutSceneCurve { get { return _moveCameraToCutSceneCurve; } }
    public AnimationCurve MoveCameraToGameCurve { get { return _moveCameraToGameCurve; } }
    public float StartGameDelay { get { return _startGameDelay; } }
    public string StartTutorialAfter { get { return _startTutorialAfter; } }
    /// <summary>
    /// The holder's Animator is fetched on first access and cached. CutScenePlayer reads its layer
    /// 0 state to decide when playback has ended.
    /// </summary>
    public Animator CameraAnimator { get { return _cameraAnimator ?? (_cameraAnimator = _cutSceneCameraHolder.GetComponent<Animator>()); } }

    void OnEnable()
    {
        // Falling back to this object's transform keeps later reads of the holder's position and
        // rotation from failing on a missing reference.
        if (_cutSceneCameraHolder == null)
        {
            Debug.LogError("Camera holder is not set for cut scene " + this);
            _cutSceneCameraHolder = transform;
        }

        // Animators and directors stay stopped until the player enters its Playing state.
        EnableAnimators(false);

        _subscriptions = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
            CommandsStreams.Main.Subscribe<int>("WavesManager.eventWaveFinished", OnWaveStarted)
        };
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void OnStartGame(StartGameData startGameData)
    {
        if (FightIndex != startGameData.FightIndex)
        {
            // Disabling runs OnDisable, which disposes both subscriptions, so this cut scene never
            // reacts to waves in a fight it does not belong to.
            enabled = false;
        }
    }

    private void OnWaveStarted(int waveId)
    {
        var localGame = Utils.GetFromStream<ILocalGame>("Server.getLocalMission", null);
        // A missing local mission counts as not Mine, so the cut scene can still start.
        bool isMine = localGame != null && localGame.GetPveType() == LocalGameType.Mine;

        if (WaveIndex == waveId && !isMine)
        {
            // The payload is this component itself; the player reads all the cut scene settings
            // from it.
            CommandsStreams.Main.OnNext(EVENT_START_CUT_SCENE, this);
        }
    }

    public void EnableAnimators(bool enable)
    {
        foreach (var animator in _animators)
        {
            animator.enabled = enable;
        }

        // Passing true starts every director and false stops them; a null directors array skips
        // this step and only the animators are toggled.
        if (_directors == null)
        {
            return;
        }

        foreach (var director in _directors)
        {
            if (enable)
            {
                director.Play();
            }
            else
            {
                director.Stop();
            }
        }
    }

    public override string ToString()
    {
        return Utils.F("CutScene FightId {0}, WaveId {1}", FightIndex, WaveIndex);
    }
}
}
