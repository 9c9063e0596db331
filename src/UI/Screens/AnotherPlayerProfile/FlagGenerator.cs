/*
 * Renders a country flag mesh into an off-screen texture on demand. Awake subscribes to a
 * command-stream event, hides the flag and its shadow, and disables the camera so it draws only
 * when asked. Each request swaps in the flag mesh and shows the objects. It then renders once into
 * a shared temporary RenderTexture, hands that texture to the caller and hides the objects again.
 */
using System;
using System.Collections;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using Yarx.Subjects;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.AnotherPlayerProfile
{
    public class FlagGenerator : MonoBehaviour
    {
        public const string FLAG_GENERATOR_EVENT = "FlagGenerator.eventGenerateFlag";
        
        [SerializeField] private Vector2Int _renderTextureSize = new Vector2Int(256, 128);
        [SerializeField] private MeshFilter _mesh;
        [SerializeField] private GameObject _flagShadow;
        [SerializeField] private Camera _camera;
        
        private IDisposable _disposable;
        private RenderTexture _renderTexture;
        
        private void Awake()
        {
            _disposable = CommandsStreams.Main.Subscribe<string, Action<Texture>, bool>(FLAG_GENERATOR_EVENT, OnGenerateRequest);
            ToggleObjects(false);
            _camera.enabled = false;
            // One texture is reused for every request, so a later request draws over the texture
            // an earlier callback received; OnDestroy releases it.
            _renderTexture = RenderTexture.GetTemporary(_renderTextureSize.x, _renderTextureSize.y);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _disposable);
            RenderTexture.ReleaseTemporary(_renderTexture);
            _renderTexture = null;
        }
        
        private void OnGenerateRequest(string countryCode, Action<Texture> callback, bool shadowOn)
        {
            _mesh.mesh = FlagUtils.GetFlagMesh(countryCode);
            ToggleObjects(true, shadowOn);
            _camera.targetTexture = _renderTexture;
            // Render draws one frame synchronously while the target is set; clearing the target
            // afterwards leaves the disabled camera pointing at nothing.
            _camera.Render();
            _camera.targetTexture = null;
            callback?.Invoke(_renderTexture);
            ToggleObjects(false);
        }
        
        private void ToggleObjects(bool active, bool shadowOn = true)
        {
            _mesh.gameObject.SetActive(active);
            // The shadow shows only when the objects are active and the request asked for it; when
            // hiding, the default true has no effect because active is false.
            _flagShadow.SetActive(active && shadowOn);
        }

        private IEnumerator WaitForNextFrame(Action postAction)
        {
            yield return new WaitForEndOfFrame();
            postAction();
        }
    }   
}
