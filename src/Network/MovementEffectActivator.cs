/*
 * Shows a particle effect that follows this object's Unit while it moves, and hides it when the
 * movement ends. Awake subscribes to the server's start and end movement commands. The handlers
 * ignore other units and pass a flag to SetActive, which gives RemoteCall two delegates: one that
 * calls the network component's RPC and one that applies the flag here. Applying the flag first
 * cancels every running coroutine. It then starts a delayed show-and-follow loop or a
 * stop-and-hide sequence, and the pooled effect instance is kept between runs.
 */
using System.Collections;
using Assets.Scripts.Common;
using Network.Client.Movement;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace Network
{
    public class MovementEffectActivator : RemoteBehaviour<MovementEffectActivatorNetwork>
    {
        #region Private

        [SerializeField]
        private GameObject _effectRoot;
        [SerializeField]
        private GameObject _effectPrefab;
        private Unit _unit;
        private GameObject _effectInstance;

        [SerializeField]
        private float _delay = 0.3f;

        private CompositeDisposable _subscriptions = new CompositeDisposable();

        #endregion

        #region Public functions

        public override void Awake()
        {
            base.Awake();
            _unit = GetComponent<Unit>();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Server.Subscribe<Unit, MovementContext>("movementController.StartMovement", OnStartMovement),
                CommandsStreams.Server.Subscribe<Unit, MovementContext>("movementController.EndMovement", OnStopMovement),
            };
        }

        void OnDestroy()
        {
            // Ending the subscriptions keeps the handlers from running on this destroyed object.
            Utils.DisposeAndSetNull(ref _subscriptions);
            // The effect was unparented when shown, so destroying this object does not take it
            // along and it has to be hidden here.
            if(_effectInstance != null)
                _effectInstance.SetActive(false);
        }

        public void OnStartMovement(Unit unit, MovementContext context)
        {
            // The streams report movement for every unit, so only events for the Unit on this
            // object change the effect.
            if(unit != null && unit == _unit)
                SetActive(true);
        }

        public void OnStopMovement(Unit unit, MovementContext context)
        {
            if(unit != null && unit == _unit)
                SetActive(false);
        }

        public void SetActive(bool isActive)
        {
            RemoteCall(() => GetNetwork().CallRpcSetActive(isActive), () => SetActiveEffect(isActive));
        }

        #endregion

        #region Private functions

        private IEnumerator DisableEmission()
        {
            if(_effectInstance == null)
                yield break;
            var particles = _effectInstance.GetComponentsInChildren<ParticleSystem>();
            foreach(var particle in particles)
            {
                particle.Stop(true);
            }
            // The one-second wait lets particles already emitted play out before the object is
            // hidden.
            yield return new WaitForSeconds(1);
            _effectInstance.SetActive(false);
        }

        private IEnumerator StartEffectWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            // The pool is asked only once, and later starts reuse the same instance.
            _effectInstance = _effectInstance ?? Singleton<GamePlay.SharedPool>.Instance.GetEffect(_effectPrefab);
            _effectInstance.transform.SetParent(null, false);
            _effectInstance.SetActive(true);
            // The loop ends only when SetActiveEffect calls StopAllCoroutines or this behaviour
            // stops.
            while(true)
            {
                _effectInstance.transform.position = _effectRoot.transform.position;
                yield return null;
            }
        }

        private void SetActiveEffect(bool isActive)
        {
            // If movement stops within the delay, the pending start is cancelled before the effect
            // appears.
            StopAllCoroutines();
            if(isActive)
            {
                StartCoroutine(StartEffectWithDelay(_delay));
            }
            else
            {
                StartCoroutine(DisableEmission());
            }
        }

        #endregion
    }
}
