/*
 * Mirrors the server's current Animator clip on clients. Each frame the server finds the clip
 * playing on layer 0 by its index in the controller's clip list. It sends that index in an RPC
 * when the clip changes or when normalized time passes the next whole number after the last sent
 * time. Clients then play that clip from its start through their own PlayableGraph bound to the
 * Animator. Indices only match if server and client use the same controller.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace GamePlay
{
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(NetworkIdentity))]
    [DisallowMultipleComponent]
    public class SyncAnimator : NetworkBehaviour
    {
        private Animator _animator;
        private List<AnimationClip> _animationClips;
        private int _currentClipIndex = -1;
        private PlayableGraph _playableGraph;
        private AnimationPlayableOutput _playableOutput;
        private float _time;

        private void Awake()
        {
            _animationClips = GetAnimator().runtimeAnimatorController.animationClips.ToList();
            _playableGraph = PlayableGraph.Create();
            _playableGraph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
            _playableOutput = AnimationPlayableOutput.Create(_playableGraph, "Animation", GetAnimator());
        }

        private void OnDestroy()
        {
            _playableGraph.Destroy();
        }

        private Animator GetAnimator()
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            return _animator;
        }

        [ClientRpc]
        private void RpcSync(int index)
        {
            var animator = GetAnimator();
            if (animator == null || _animationClips == null)
            {
                return;
            }

            // Out-of-range indices are ignored. Each accepted call plays a newly created clip
            // playable, so playback restarts from the clip's start.
            if (index < _animationClips.Count && _animationClips[index] != null)
            {
                _playableOutput.SetSourcePlayable(AnimationClipPlayable.Create(_playableGraph, _animationClips[index]));
                _playableGraph.Play();
            }
        }

        private void Update()
        {
            ServerUpdate();
        }

        [ServerCallback]
        public void ServerUpdate()
        {
            if (!NetworkServer.active)
            {
                return;
            }

            var animator = GetAnimator();
            if (animator == null)
            {
                return;
            }

            var clipInfo = animator.GetCurrentAnimatorClipInfo(0);
            var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            if (clipInfo.Length > 0)
            {
                var clipIndex = (short)_animationClips.ToList().IndexOf(clipInfo.First().clip);
                // _time holds the normalized time at the last send, so a looping clip is resent
                // once per loop. For example, after a send at 1.3, the next send comes when
                // normalized time passes 2.
                if (clipIndex != _currentClipIndex || stateInfo.normalizedTime > Mathf.Ceil(_time))
                {
                    _time = stateInfo.normalizedTime;
                    _currentClipIndex = clipIndex;
                    RpcSync(clipIndex);
                }
            }
        }
    }
}
