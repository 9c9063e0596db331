/*
 * Base for effects that register themselves per camera on the shared command stream, so that other
 * code can find them and call ProccesImage. Awake binds the camera and subscribes to EVENT_GET.
 * FindImageEffectsForCamera publishes that event with a callback, and each effect bound to the
 * requested camera adds itself to the returned list.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarx;

namespace ImageEffects
{
    public abstract class ImageEffect : MonoBehaviour
    {
        public const string EVENT_GET = "ImageEffect.EventGet";

        [SerializeField]
        protected Shader _shader;

        [SerializeField]
        private Camera _camera;

        protected CompositeDisposable _subscriptions;
        private Material _material;

        public Shader Shader
        {
            get { return _shader; }
            set { _shader = value; }
        }

        protected virtual void Awake()
        {
            // Falls back to the main camera when none was assigned in the inspector. OnValidate
            // does the same in the editor.
            _camera = _camera ?? (_camera = Camera.main);
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Camera, Action<ImageEffect>>(EVENT_GET, OnEventGet));
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnEventGet(Camera camera, Action<ImageEffect> callback)
        {
            if (camera == _camera)
            {
                callback.Invoke(this);
            }
        }

        public static List<ImageEffect> FindImageEffectsForCamera(Camera camera)
        {
            var result = new List<ImageEffect>();

            // The list is returned right after OnNext, so it holds only the answers delivered
            // during that call.
            CommandsStreams.Main.OnNext<Camera, Action<ImageEffect>>(EVENT_GET, camera, (effect) =>
            {
                result.Add(effect);
            });

            return result;
        }

        public abstract void ProccesImage(RenderTexture source, RenderTexture target);

        protected Material Material
        {
            get
            {
                // Unity's object test is false for a destroyed material too, so the material is
                // then rebuilt from _shader on the next access.
                if (!_material)
                {
                    _material = new Material(_shader)
                    {
                        hideFlags = HideFlags.HideAndDontSave
                    };
                }
                return _material;
            }
        }

        private void OnValidate()
        {
            _camera = _camera ?? (_camera = Camera.main);
        }
    }
}
