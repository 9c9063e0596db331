/*
 * Shows the player character on the profile screen. On enable, it points the character's model
 * loader at the placeholder transform. Camera setup applies the default camera settings, parents
 * the character under the placeholder keeping its local offsets, and re-enables its child
 * renderers.
 */
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UI.Screens.FightPrepare;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace UI
{
    public class PlayerProfileCharacterController : ScreenModelController
    {
        [SerializeField] private GameObject _blakeGameObject;
        [SerializeField] private GameObject _blakePosition;
        
        private void OnEnable()
        {
            var loader = _blakeGameObject.GetComponent<PlayerModelLoader>();
            if (loader != null)
            {
                loader.TransformForUiPlaceholder = _blakePosition.transform;
            }
        }

        protected override void InitializeCameraSettings()
        {
            ApplyCameraSettings(_defaultSettings);
            
            _blakeGameObject.SetActive(true);
            _blakeGameObject.transform.SetParent(_blakePosition.transform, false);
            _blakeGameObject.ForEachChild<Renderer>(childRenderer => { childRenderer.enabled = true; });
        }
    }
}
