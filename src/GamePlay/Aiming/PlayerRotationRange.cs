/*
 * Answers rotation-range requests on CommandsStreams.Main with this component's serialized range,
 * subscribing in Start and disposing the subscription in OnDestroy.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace GamePlay.Aiming {
    public class PlayerRotationRange : MonoBehaviour {
        public const string EVENT_GET_ROTATION_RANGE = "PlayerRotationRange.getRotationRange";
        public const float DEFAULT_RANGE             = 130;

        [HideInInspector]
        [SerializeField]
        private float _range;

        public float Range {
            // Readable only inside this class; other code gets the value through GetRange.
            private get => _range;
            set => _range = value;
        }

        private CompositeDisposable _subscriptions;

        public static float GetRange() {
            // The callback overwrites result; if no instance answers before OnNext returns, the
            // default of 130 is returned.
            var result = DEFAULT_RANGE;
            CommandsStreams.Main.OnNext(EVENT_GET_ROTATION_RANGE, (Action<float>)(range => { result = range; }));
            return result;
        }

        public void Start() {
            _subscriptions = new CompositeDisposable {
                CommandsStreams.Main.Subscribe<Action<float>>(EVENT_GET_ROTATION_RANGE, OnGetRotationRange)
            };
        }

        public void OnDestroy() {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnGetRotationRange(Action<float> callback) {
            callback(Range);
        }
    }
}
