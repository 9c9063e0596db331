/*
 * Renders a set of unit models through a dedicated camera into a screen-sized render texture,
 * shown on a RawImage that arrives through a command event. Whenever the component is enabled or a
 * target arrives, the units are reset to their base pose with physics frozen and lights and
 * renderers on. A null target turns the camera off. The same RawImage again reuses the existing
 * texture. A different RawImage gets a freshly created texture, and the old one is released.
 */
namespace UI
{
    using Assets.Scripts.Common;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using Yarx;

    public class FightPrepareCharacterView : MonoBehaviour
    {
        public const string EVENT_SET_CAMERA_TARGET = "FightPrepareCharacterView.eventSetCameraTarget";
        public const string EVENT_RESET_CAMERA_TARGET = "FightPrepareCharacterView.eventResetCameraTarget";

        [SerializeField]
        private Camera _camera;

        [SerializeField]
        private GameObject[] _units;

        private CompositeDisposable _subscriptions;
        private RenderTexture _texture;
        private RawImage _rawImage;

        // MonoBehaviour

        private void Awake()
        {
            this._subscriptions = new CompositeDisposable();

            this._subscriptions.Add(CommandsStreams.Main.Subscribe<RawImage>(
                EVENT_SET_CAMERA_TARGET,
                this.OnSetCameraTarget));
        }

        private void OnDestroy()
        {
            // The camera is detached before the texture is released, so it no longer points at it.
            this._camera.targetTexture = null;
            this.ReleaseTexture();
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref this._subscriptions);
        }
        
        private void OnEnable()
        {
            this.Reset();
        }

        /// <summary>
        /// Unity also calls a method named Reset in the editor when the component is reset. Every
        /// unit is expected to carry an Animator.
        /// </summary>
        private void Reset()
        {
            foreach (var unit in this._units)
            {
                unit.GetComponent<Animator>().SetBool("isAtBase", true);

                unit.GetComponentsInChildren<Rigidbody>().ToList().ForEach(item =>
                {
                    item.isKinematic = true;
                });

                unit.GetComponentsInChildren<Light>().ToList().ForEach(item =>
                {
                    item.enabled = true;
                });

                unit.GetComponentsInChildren<Renderer>().ToList().ForEach(item =>
                {
                    item.enabled = true;
                });
            }
        }

        private void OnSetCameraTarget(RawImage rawImage)
        {
            this._camera.enabled = rawImage != null;

            if (rawImage == null)
            {
                // The texture is kept, so a later call with the same RawImage can reattach it.
                this._camera.targetTexture = null;
                return;
            }

            this.Reset();

            if (rawImage == this._rawImage)
            {
                this._camera.targetTexture = this._texture;
            }
            else
            {
                this._rawImage = rawImage;

                this.ReleaseTexture();

                // Sized from the screen at creation time, with a 24-bit depth buffer; reusing the
                // same RawImage keeps that size.
                this._texture = GraphicsWrapper.CreateRenderTexture(
                    Screen.width,
                    Screen.height,
                    24);

                this._texture.useMipMap = false;
                this._texture.autoGenerateMips = false;
                this._texture.Create();

                this._camera.enabled = true;
                this._camera.targetTexture = this._texture;

                rawImage.texture = this._texture;

                // Expects a CanvasGroup on the RawImage's object; its alpha is forced to fully
                // visible.
                rawImage.GetComponent<CanvasGroup>().alpha = 1f;
            }
        }

        private void ReleaseTexture()
        {
            if (this._texture != null)
            {
                GraphicsExtentions.SafeReleaseTexture(this._texture, this._camera);
                this._texture = null;
            }
        }
    }
}
