/*
 * Gives an Image its own material copy and feeds its shader the sprite's position inside the
 * texture, plus a flag for the disabled look. The copy is made in Awake and destroyed in
 * OnDestroy, so shader values set here affect only this image.
 */
namespace UI
{
    using Assets.Scripts.Common;

    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Image))]
    public class MissionInfoImage : MonoBehaviour
    {
        [SerializeField]
        private Image _image;

        private Material _ownMaterial;

        private void Awake()
        {
            this._image = this.GetComponent<Image>();
            this._ownMaterial = new Material(this._image.material);
            this._image.material = this._ownMaterial;
        }

        private void OnDestroy()
        {
            Destroy(this._ownMaterial);
        }

        private void Start()
        {
            // Covers a sprite assigned before play, which SetSprite never received.
            this.UpdateSpriteRect();
        }

        public void SetSprite(Sprite sprite, bool disabled = false)
        {
            this._image.sprite = sprite;
            // This writes to the Image's own material instance, created in Awake.
            this._image.material.SetFloat("_NoiseOp", disabled ? 1.0f : 0.0f);
            this.UpdateSpriteRect();
        }

        private void UpdateSpriteRect()
        {
            if (this._image.sprite == null)
            {
                return;
            }

            Rect rect = this._image.sprite.rect;
            // Turns the pixel rect into fractions of the texture. Example: rect (256, 0, 128, 128)
            // on a 1024 x 512 texture gives (0.25, 0, 0.125, 0.25).
            rect.x /= this._image.sprite.texture.width;
            rect.y /= this._image.sprite.texture.height;
            rect.width /= this._image.sprite.texture.width;
            rect.height /= this._image.sprite.texture.height;
            this._image.material.SetVector("_AtlasPos", new Vector4(rect.x, rect.y, rect.width, rect.height));
        }
    }
}
