/*
 * Stores a reference local rotation for each bone, so that RagdollController can switch the bones
 * into that pose and back. In the editor, ticking _fill with _root assigned replaces the list with
 * every transform under the root, inactive ones included, together with their current local
 * rotations, and then unticks itself. TPoseRotation saves each bone's current rotation in
 * TempRotation before applying the stored one, so RestoreRotation returns the right pose only when
 * it is called after TPoseRotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;

namespace GamePlay.Ragdoll
{
    /// <summary>
    /// Свойство у объекта, который позволяет задать t-pose для выходов из ragdoll колибри, иначе могут быть искарежения в положения.
    /// </summary>
    public class RagdollSettings : MonoBehaviour
    {
        [Serializable]
        public class Bone
        {
            public Transform BoneTransform;
            public Quaternion Rotation;

            /// <summary>
            /// Runtime-only: holds the pose saved by TPoseRotation and is neither serialized nor
            /// shown in the inspector.
            /// </summary>
            [NonSerialized, HideInInspector]
            public Quaternion TempRotation;
        }

        [SerializeField, Tooltip("Инструмент для само заполнения")]
        private GameObject _root;

        [SerializeField]
        private bool _fill;

        [SerializeField]
        private List<Bone> _bones = new List<Bone>();

        private void OnValidate()
        {
            if (!_fill ||
                _root == null)
            {
                return;
            }

            _bones.Clear();

            foreach (Transform transform in _root.GetComponentsInChildren<Transform>(true))
            {
                _bones.Add(new Bone { BoneTransform = transform, Rotation = transform.localRotation });
            }

            _fill = false;
        }

        public void TPoseRotation()
        {
            foreach (Bone bone in _bones)
            {
                // Entries with a missing transform are skipped here and in RestoreRotation.
                if (bone == null ||
                    bone.BoneTransform == null)
                {
                    continue;
                }

                bone.TempRotation = bone.BoneTransform.localRotation;
                bone.BoneTransform.localRotation = bone.Rotation;
            }
        }

        public void RestoreRotation()
        {
            foreach (Bone bone in _bones)
            {
                if (bone == null ||
                    bone.BoneTransform == null)
                {
                    continue;
                }

                bone.BoneTransform.localRotation = bone.TempRotation;
            }
        }
    }
}
