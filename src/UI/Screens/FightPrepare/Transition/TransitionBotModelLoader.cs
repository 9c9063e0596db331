/*
 * Loads a unit's psi capsule prefab into a placeholder transform and can start its intro
 * animation. Load starts an async load only for a new unit. OnLoaded parents the model, applies
 * every transition settings component with the leader flag and the prefab path, sets the layers
 * and sets up the animation. Over the main stream, the placeholder pose can be set or reported by
 * matching a serialized id, which TransitionBotsPlaceholdersSettings uses to save and restore
 * layouts.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using ServerData;
using Yarx;
using Yarx.Subjects;
using UnityEngine;

namespace UI.Screens.FightPrepare.Transition
{
    public class TransitionBotModelLoader : ModelLoader
    {
        [SerializeField] private Transform _modelPlaceholder;

        private bool _playIntroAnimation;
        private Units _unit;
        private Coroutine _coroutine;
        private CompositeDisposable _settingsSubscriptions;
        private bool _isLeader;
        /// <summary>
        /// A new GUID comes from the initializer, but the serialized value replaces it on load, so
        /// the id stays stable and keeps matching saved settings items.
        /// </summary>
        [SerializeField] private string _id = Guid.NewGuid().ToString();

        public Transform ModelPlaceholder { get { return _modelPlaceholder; } }

        public bool Enabled
        {
            get { return _modelPlaceholder.gameObject.activeSelf; }
            set { _modelPlaceholder.gameObject.SetActive(value); }
        }

        public void Load(Units unit, bool isLeader)
        {
            // The same unit reference returns early, so a repeat call does not update the leader
            // flag.
            if (_unit == unit)
            {
                return;
            }

            _unit = unit;
            _isLeader = isLeader;
            AsyncLoad(unit.PsiCapsulePrefab);
        }

        public void Init(bool playIntroAnimation = false)
        {
            // On a hidden placeholder, Init is ignored and the intro flag is not stored.
            if (!Enabled)
            {
                return;
            }

            _playIntroAnimation = playIntroAnimation;
            // When the model is not loaded yet, the stored flag is used later by OnLoaded.
            if (_loadedObject != null)
            {
                InitializeAnimation(_loadedObject, playIntroAnimation);
            }
        }

        private void InitializeAnimation(GameObject model, bool playIntroAnimation)
        {
            var runtimeAnimatorContainer = model.GetComponent<TransitionRuntimeAnimatorContainer>();
            if (runtimeAnimatorContainer != null)
            {
                runtimeAnimatorContainer.Set();
            }

            if (!playIntroAnimation)
            {
                return;
            }

            var animator = model.GetComponent<Animator>();

            _coroutine = StartCoroutine(WaitForInitialization(animator));
        }

        private IEnumerator WaitForInitialization(Animator animator)
        {
            // Waits one frame at a time until the animator is initialized, then sets the interface
            // parameter.
            while (!animator.isInitialized)
            {
                yield return null;
            }
            animator.SetInteger("interface", 1);
        }
        protected override void OnLoaded(GameObject model)
        {
            model.transform.SetParent(ModelPlaceholder, false);

            var settings = model.GetComponents<TransitionSettingsBase>();
            if (settings != null)
            {
                var prefabPath = Utils.GetFullResourcesPath(_unit.GetBasePrefabPath());
                foreach (var setting in settings)
                {
                    setting.Apply(_isLeader);
                    setting.PrefabPath = prefabPath;
                }
            }

            // The model and all its descendants take the placeholder's layer.
            model.SetLayerRecursivley(ModelPlaceholder.gameObject.layer);

            InitializeAnimation(model, _playIntroAnimation);
        }

        protected override void DestroyModel()
        {
            if (_coroutine != null)
            {
                // Stops a pending intro coroutine so it does not run against the model being
                // destroyed.
                StopCoroutine(_coroutine);
            }

            DestroyModel(false);
        }

        private void Awake()
        {
            // These subscriptions live from Awake to OnDestroy, so poses are applied and reported
            // even while the object is disabled.
            _settingsSubscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<string, Vector3, Quaternion>(TransitionBotsPlaceholdersSettings.EVENT_APPLY_SETTINGS, OnApplySettings),
                CommandsStreams.Main.Subscribe<Action<string, Vector3, Quaternion>>(TransitionBotsPlaceholdersSettings.EVENT_SAVE_SETTINGS, OnSaveSettings)
            };
        }

        private void OnApplySettings(string id, Vector3 localPosition, Quaternion localRotation)
        {
            // Only the loader whose id matches the broadcast id moves its placeholder.
            if (id != _id)
            {
                return;
            }

            _modelPlaceholder.localPosition = localPosition;
            _modelPlaceholder.localRotation = localRotation;
        }

        private void OnSaveSettings(Action<string, Vector3, Quaternion> callback)
        {
            if (callback != null)
            {
                callback(_id, _modelPlaceholder.localPosition, _modelPlaceholder.localRotation);
            }
        }

        private void OnDestroy()
        {
            _settingsSubscriptions.DisposeAndSetNull();
        }
    }
}
