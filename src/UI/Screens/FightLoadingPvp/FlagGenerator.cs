/*
 * Renders country flag textures on request. A dedicated camera draws the flag mesh for a country
 * and team into a new 256×128 render texture, which is cached by mesh name and passed to the
 * caller's callback. Requests are served through the command stream until the PvP matching screen
 * is loaded from the proxy scene; the generator then unsubscribes and deactivates itself. Cached
 * textures are released on destroy.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightLoadingPvp
{
    public class FlagGenerator : MonoBehaviour
    {
        public const string EVENT_GET_FLAG_TEXTURE = "FlagGenerator.GetFlag";

        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private MeshFilter _flagMeshRenderer;

        private System.IDisposable _subscriptions;

        private Dictionary<string, RenderTexture> _cache = new Dictionary<string, RenderTexture>();

        private void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<System.Action<RenderTexture>, string, Network.Groups>(EVENT_GET_FLAG_TEXTURE, OnGetFlagTexture),
                CommandsStreams.Main.Subscribe("ProxyScene.onLoadPvpMatching", (Callback) OnLoadMatchingScreenFromProxy )
            };
        }

        private void OnLoadMatchingScreenFromProxy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            gameObject.SetActive(false);
        }

        public void OnGetFlagTexture(System.Action<RenderTexture> setFlag,
            string countryCode, Network.Groups team)
        {
            var meshName = FlagUtils.GetFlagMeshName(countryCode, team);
            // Repeat requests for the same mesh name get the same texture, so rows showing the
            // same flag share one texture.
            if (_cache.ContainsKey(meshName))
            {
                setFlag(_cache[meshName]);
                return;
            }
            var renderTexture = GraphicsWrapper.CreateRenderTexture(256, 128, 24);
            renderTexture.name = meshName;
            var mesh = Resources.Load<Mesh>(meshName);
            // A missing mesh falls back to the team's default mesh. The result is cached under the
            // requested name, so the lookup is not repeated.
            if (mesh == null)
            {
                mesh = FlagUtils.GetDefaultFlagMesh(team);
            }
            _flagMeshRenderer.mesh = mesh;
            // The camera is enabled only for this single manual render, and its target is cleared
            // straight afterwards.
            _camera.enabled = true;
            _camera.targetTexture = renderTexture;
            _camera.Render();
            _camera.targetTexture = null;
            _camera.enabled = false;
            _cache[meshName] = renderTexture;
            setFlag(renderTexture);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            if (_camera != null)
            {
                _camera.targetTexture = null;
            }
            // Components that received these textures still hold references to them after this
            // release.
            foreach (var item in _cache)
            {
                GraphicsWrapper.ReleaseWrapper(item.Value);
            }
        }
    }
}
