/*
 * Shows a weapon model on a screen character. Initialize collects every descendant tagged
 * "WeaponBone", searching depth-first, and then loads a weapon either from an Item's UiPrefab and
 * kind or from a bare prefab path. For each bone it destroys the existing children and
 * instantiates the prefab from Resources under that bone. It then hands the model's view settings
 * to a parent BaseWeaponModelController, applies the local transform set for the weapon kind, and
 * strips rigidbodies and colliders. The kind also goes into the Animator's "WeaponType" parameter
 * at that point and again whenever the component is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UI;
using UnityEngine;
using UnityEngine.Profiling;
using ServerData;

namespace GamePlay
{
    /// <summary>
    /// Inspector entry giving a weapon model's local placement for one kind; the first entry with a
    /// matching Kind wins.
    /// </summary>
    [Serializable]
    public class ScreenModelWeaponKindSettings
    {
        public WeaponKinds Kind;
        public Vector3 LocalPosition;
        public Vector3 LocalRotation;
        public Vector3 LocalScale = Vector3.one;
    }

    public class ScreenModelWeaponLoader : MonoBehaviour
    {
        private const string WEAPON_TAG = "WeaponBone";
        /// <summary>
        /// Last kind passed to ChangeWeapon; None leaves the Animator untouched.
        /// </summary>
        private WeaponKinds _weaponType;

        [SerializeField]
        private List<ScreenModelWeaponKindSettings> _weaponKindSettings = new List<ScreenModelWeaponKindSettings>();

        private List<Transform> _weaponBones = new List<Transform>();

        private void OnEnable()
        {
            UpdateWeaponType();
        }

        public void Initialize(Item weapon)
        {
            _weaponBones.Clear();
            // Bones are searched again on each Initialize, so bones added later are found only by
            // a new call.
            FindInChildWeaponBone(gameObject.transform);
            UpdateWeapon(weapon);
        }

        public void Initialize(string weaponPath)
        {
            _weaponBones.Clear();
            FindInChildWeaponBone(gameObject.transform);
            // A bare path carries no kind, so the Animator is not updated, and placement uses any
            // entry for None, or identity if there is none.
            ChangeWeapon(weaponPath, WeaponKinds.None);
        }

        public void UpdateWeapon(Item weapon)
        {
            if (weapon == null)
            {
                return;
            }

            // A null item, or one whose Type is not ItemWeapon, is ignored.
            Item.ItemWeapon weaponSettings = weapon.Type as Item.ItemWeapon;
            if (weaponSettings == null)
            {
                return;
            }

            ChangeWeapon(weapon.UiPrefab, weaponSettings.Kind.Type);
        }

        private void ChangeWeapon(string prefabPath, WeaponKinds weaponType)
        {
            // Without any tagged bone nothing changes, not even the stored kind.
            if (_weaponBones.Count == 0)
            {
                return;
            }

            _weaponType = weaponType;
            UpdateWeaponType();

            GameObject prefab = Resources.Load<GameObject>(prefabPath);

            if (prefab == null)
            {
                return;
            }

            // Each bone gets its own instance, and Weapon and WeaponTransform end up pointing at
            // the one under the last bone.
            for (int i = 0; i < _weaponBones.Count; i++)
            {
                Transform bone = _weaponBones[i];

                foreach (Transform child in bone)
                {
                    if (child != null)
                    {
                        // Destroy takes effect at the end of the frame, so the old children are
                        // still present when the new instance is attached.
                        Destroy(child.gameObject);
                    }
                }

                WeaponTransform = Instantiate(prefab).transform;
                Weapon = WeaponTransform.GetComponent<Weapon>();
                WeaponTransform.SetParent(bone, false);
                WeaponTransform.gameObject.SetActive(true);

                BaseWeaponModelController baseWeaponModelController = GetComponentInParent<BaseWeaponModelController>();
                if (baseWeaponModelController != null)
                {
                    WeaponScreenModelViewSettings settings = WeaponTransform.GetComponentInChildren<WeaponScreenModelViewSettings>();
                    baseWeaponModelController.ForceApplySettings(settings);
                }

                ApplyTransformSettings(WeaponTransform, weaponType);

                // The display copy keeps no physics components.
                Utils.RemoveComponentsInChildren<Rigidbody>(WeaponTransform.gameObject, true);
                Utils.RemoveComponentsInChildren<Collider>(WeaponTransform.gameObject, true);
            }
        }

        private void ApplyTransformSettings(Transform weaponTransform, WeaponKinds weaponKind)
        {   
            ScreenModelWeaponKindSettings kindSettings = _weaponKindSettings.FirstOrDefault(settings => settings.Kind == weaponKind);
            bool needApplySettings = kindSettings != null;

            if (needApplySettings)
            {
                weaponTransform.localPosition = kindSettings.LocalPosition;
                weaponTransform.localRotation = Quaternion.Euler(kindSettings.LocalRotation);
                weaponTransform.localScale = kindSettings.LocalScale;
                return;
            }

            weaponTransform.localPosition = Vector3.zero;
            weaponTransform.localRotation = Quaternion.identity;
            weaponTransform.localScale = Vector3.one;
        }

        private void UpdateWeaponType()
        {
            Animator animator = GetComponent<Animator>();
            if (_weaponType != WeaponKinds.None && animator != null)
            {
                animator.SetInteger("WeaponType", (int) _weaponType);
                // FightFinished is set only if some parameter name contains that text, so
                // controllers without such a parameter are not asked to set it.
                if (animator.parameters.Any(p => p.name.Contains("FightFinished")))
                {
                    animator.SetTrigger("FightFinished");
                }
            }
        }

        private void FindInChildWeaponBone(Transform parent)
        {
            foreach (Transform child in parent)
            {
                if (child.CompareTag(WEAPON_TAG))
                {
                    _weaponBones.Add(child);
                }

                // Recursion also continues beneath tagged bones, so nested tagged bones are
                // collected as well.
                FindInChildWeaponBone(child);
            }
        }

        public Weapon Weapon { get; private set; }
        public Transform WeaponTransform { get; private set; }
    }
}
