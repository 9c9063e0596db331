/*
 * On content load, asks the flag generator for a texture of the enemy player's country and puts it
 * on the mesh renderer's main texture. The subscription is renewed each time the component is
 * enabled and released only on destroy, so it also reacts while the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Network;
using Assets.Scripts.Common;

namespace UI
{
    public class HoloFlagController : MonoBehaviour
    {
        [SerializeField] private MeshRenderer _meshRenderer;
        private CompositeDisposable _subscriptions;

        private void OnEnable()
        {
            // Subscribes on every enable, disposing any previous subscription set first.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnAcceptData)
            };
        }

        private void OnAcceptData(AcceptData acceptData)
        {
            var country = acceptData.EnemyPlayerCountry;
            CommandsStreams.Main.OnNext("FlagGenerator.eventGenerateFlag", country, (System.Action<Texture>) OnGetTexture, false);
        }

        private void OnGetTexture(Texture texture)
        {
            // Accessing .material gives this renderer its own material instance, so other
            // renderers that shared the material keep their texture.
            Material m = _meshRenderer.material;
            m.SetTexture("_MainTex", texture);
        }
        
        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
