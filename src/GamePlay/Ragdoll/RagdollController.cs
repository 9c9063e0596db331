/*
 * Turns a character's ragdoll off and back on by replacing its physics components with snapshots.
 * Disable records every Rigidbody in a RigidbodyDisabler and every Joint in a JointDisabler, then
 * destroys the components. Enable recreates them from those records, skipping body parts whose
 * BodyPartDetacher reports them detached. A single _enable flag pairs the calls, so a second
 * Disable before Enable, or an Enable before any Disable, does nothing. When the root has a
 * RagdollSettings, Enable puts the bones into its stored pose while the components are rebuilt and
 * returns them to their pose afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;

using Object = UnityEngine.Object;

namespace GamePlay.Ragdoll
{
    public class RagdollController
    {
        /// <summary>
        /// Taken from the root in Disable(GameObject) and cleared at the end of Enable, so the
        /// stored pose serves one enable cycle only.
        /// </summary>
        private RagdollSettings _settings;

        private readonly List<Rigidbody> _rigidbodies = new List<Rigidbody>();

        private List<RigidbodyDisabler> _rigidbodyDisablers = new List<RigidbodyDisabler>();
        private List<JointDisabler> _jointDisablers = new List<JointDisabler>();
        private readonly List<BodyPartDetacher> _bodyPartDetachers = new List<BodyPartDetacher>();

        /// <summary>
        /// Bone objects whose detacher reports them detached; rebuilt on each Enable and matched
        /// against each disabler's GameObject.
        /// </summary>
        private readonly HashSet<GameObject> _detachedBodyParts = new HashSet<GameObject>();

        /// <summary>
        /// Disablers whose bodies are recreated but never passed to Utils.EnableRigidbody;
        /// membership compares by GameObject through RigidbodyDisabler's equality.
        /// </summary>
        private HashSet<RigidbodyDisabler> _excludedList = new HashSet<RigidbodyDisabler>();

        private bool _enable = true;

        public RagdollController()
        {
            ActiveRigidbodies = new List<Rigidbody>();
        }

        /// <summary>
        /// Выключаются все элементы рэгдолла
        /// </summary>
        public void Disable(GameObject gameObject)
        {
            _settings = gameObject.GetComponent<RagdollSettings>();
            var rigidbodies = new List<Rigidbody>(gameObject.GetComponentsInChildren<Rigidbody>());
            var joints = new List<Joint>(gameObject.GetComponentsInChildren<Joint>());
            // The list overload refills _bodyPartDetachers in place; Enable later reads it to find
            // detached parts.
            gameObject.GetComponentsInChildren(_bodyPartDetachers);

            Disable(rigidbodies, joints);
        }

        public void Disable(List<Rigidbody> rigidbodies, List<Joint> joints, HashSet<Rigidbody> excludedList = null)
        {
            if (!_enable)
            {
                return;
            }

            // Cleared before the empty check, so even a call with no components counts as disabled
            // and blocks a repeat.
            _enable = false;

            if (rigidbodies.Count == 0 && joints.Count == 0)
            {
                return;
            }

            _rigidbodies.Clear();

            // Lets each JointDisabler look up the snapshots of the bodies it connects; a rigidbody
            // listed twice would make Add throw.
            var dict = new Dictionary<Rigidbody, RigidbodyDisabler>();

            foreach (var rigidbody in rigidbodies)
            {
                var disabler = RigidbodyDisabler.Create(rigidbody);

                _rigidbodyDisablers.Add(disabler);

                if (excludedList != null && excludedList.Contains(rigidbody))
                {
                    _excludedList.Add(disabler);
                }

                dict.Add(rigidbody, disabler);
            }

            foreach (Joint joint in joints)
            {
                var jointDisabler = JointDisabler.Create(joint, dict);

                if (jointDisabler != null)
                {
                    _jointDisablers.Add(jointDisabler);
                }
            }

            // Every joint is recorded before anything is destroyed, while the bodies it connects
            // still exist.
            foreach (var joint in joints)
            {
                Object.Destroy(joint);
            }

            foreach (var rigidbody in rigidbodies)
            {
                Object.Destroy(rigidbody);
            }
        }


        /// <summary>
        /// Восстанавливаются все выключенные элементы рэгдолла
        /// </summary>
        public void Enable()
        {
            if (_enable)
            {
                return;
            }

            _enable = true;

            if (_settings != null)
            {
                _settings.TPoseRotation();
            }


            if (_rigidbodyDisablers.Count == 0 &&
                _jointDisablers.Count == 0)
            {
                return;
            }

            ActiveRigidbodies.Clear();
            _detachedBodyParts.Clear();


            foreach (BodyPartDetacher detacher in _bodyPartDetachers)
            {
                if (detacher.IsDetached)
                {
                    _detachedBodyParts.Add(detacher.ShrinkBone);
                }
            }

            var dict = new Dictionary<RigidbodyDisabler, Rigidbody>();

            // Bodies on detached parts are not recreated, and joints on them are skipped below.
            foreach (var disablerElement in _rigidbodyDisablers)
            {
                if (_detachedBodyParts.Contains(disablerElement.GameObject))
                {
                    continue;
                }

                var rigidbody = disablerElement.Restore();

                dict.Add(disablerElement, rigidbody);
                ActiveRigidbodies.Add(rigidbody);

                // Excluded bodies still go into ActiveRigidbodies and the joint map, but stay out
                // of Rigidbodies.
                if (_excludedList.Contains(disablerElement))
                {
                    continue;
                }

                Utils.EnableRigidbody(rigidbody, true);
                _rigidbodies.Add(rigidbody);
            }

            foreach (JointDisabler jointDisabler in _jointDisablers)
            {
                if (_detachedBodyParts.Contains(jointDisabler.GameObject))
                {
                    continue;
                }

                jointDisabler.Restore(dict);
            }

            // After this, only the snapshots of detached parts remain in the lists.
            _rigidbodyDisablers.RemoveAll(IsAttached);
            _jointDisablers.RemoveAll(IsAttached);

            _excludedList.Clear();

            if (_settings != null)
            {
                _settings.RestoreRotation();
            }

            _settings = null;
        }

        public List<Rigidbody> Rigidbodies
        {
            get { return _rigidbodies; }
        }

        public List<Rigidbody> ActiveRigidbodies { get; set; }

        private bool IsAttached(JointDisabler disabler)
        {
            return !_detachedBodyParts.Contains(disabler.GameObject);
        }

        private bool IsAttached(RigidbodyDisabler disabler)
        {
            return !_detachedBodyParts.Contains(disabler.GameObject);
        }
    }
}
