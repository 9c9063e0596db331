/*
 * Shows a 3D model on the profile screen that the user can spin by dragging and tap to report a
 * click. The generic base remembers the last info it loaded. It reloads the prefab only when new
 * info differs, destroying the old model first; otherwise it goes straight to OnModelLoaded. Drag
 * handlers rotate the model around world up and set a flag that blocks clicks during a drag. The
 * armour subclass sets up a weapon after every armour load or reuse, initializing or updating the
 * weapon loader only when the weapon item changed.
 */
using System;
using ServerData;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Screens.AnotherPlayerProfile
{
    public abstract class AnotherPlayerProfileModelLoader<T> : ModelLoader, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField]
        float _dragSensitivity = 0.5f;
        [SerializeField]
        Quaternion _initialRotation = Quaternion.identity;

        T _previousInfo;
        Action<ModelLoader> _onClicked;
        bool _isDragging;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks that arrive while a drag is in progress are ignored, so spinning the model is
            // not taken as a tap.
            if (_isDragging)
            {
                return;
            }

            if (_onClicked != null)
            {
                _onClicked(this);
            }
        }

        public void OnClick(Action<ModelLoader> onClicked)
        {
            _onClicked = onClicked;
        }

        protected abstract void OnModelLoaded();

        protected void LoadModel(T info, string prefabPath)
        {
            // Rotation and drag state are reset on every call, even when the model is reused, so a
            // model spun earlier starts again at the initial rotation.
            transform.localRotation = _initialRotation;
            _isDragging = false;

            // Equals decides reuse: equal info keeps the existing model and only reruns
            // OnModelLoaded, skipping the async prefab load.
            if (!info.Equals(_previousInfo))
            {
                if (_previousInfo != null)
                {
                    DestroyModel();
                }
                _previousInfo = info;
                AsyncLoad(prefabPath);
            }
            else
            {
                OnModelLoaded();
            }
        }


        public void OnDrag(PointerEventData eventData)
        {
            // Horizontal pointer movement in pixels times sensitivity gives the angle in degrees.
            // For example, a 20-pixel drag to the right at 0.5 rotates by -10 degrees about world
            // up.
            transform.Rotate(Vector3.up, -eventData.delta.x * _dragSensitivity, Space.World);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _isDragging = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _isDragging = false;
        }
    }

    public class AnotherPlayerProfileUserModelLoader : AnotherPlayerProfileModelLoader<Item.Armor>
    {
        [SerializeField]
        GamePlay.ScreenModelWeaponLoader _weaponLoader;

        Item _weaponInfo;
        Item _previousWeaponInfo;

        public void LoadModel(Item.Armor armorInfo, Item weaponInfo)
        {
            _weaponInfo = weaponInfo;
            LoadModel(armorInfo, armorInfo.GetBaseArmorPrefab());
        }

        protected override void OnModelLoaded()
        {
            LoadWeaponModel();
        }

        protected override void OnLoaded(GameObject model)
        {
            base.OnLoaded(model);
            // A new armour model brings new weapon bones, so the weapon is set up on it anew.
            _previousWeaponInfo = null;
            LoadWeaponModel();
        }

        void LoadWeaponModel()
        {
            // Null means no weapon has been set up on the current model yet, so the loader is
            // initialized. Later calls with a different item only swap the weapon.
            if (_previousWeaponInfo == null)
            {
                _previousWeaponInfo = _weaponInfo;
                _weaponLoader.Initialize(_weaponInfo);
            }
            else if (_previousWeaponInfo != _weaponInfo)
            {
                _previousWeaponInfo = _weaponInfo;
                _weaponLoader.UpdateWeapon(_weaponInfo);
            }
        }
    }
}
