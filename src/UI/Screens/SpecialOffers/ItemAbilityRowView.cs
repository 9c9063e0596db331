using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
    /// <summary>
    /// Row with the title and preview of an item's ability. When told to wait, the preview is
    /// loaded once the row is enabled instead of at Init.
    /// </summary>
    public class ItemAbilityRowView : MonoBehaviour
    {
        [SerializeField] private Text _title;
        [SerializeField] private Image _preview;

        private bool _shouldWaitEventToLoad;
        private ItemAbility _ability;

        public void SetShouldWaitEventToLoad(bool shouldWait)
        {
            _shouldWaitEventToLoad = shouldWait;
        }

        public void Init(Item item)
        {
            _ability = item.Ability;
            if (_ability == null)
            {
                return;
            }

            _title.text = _ability.Title;
            if (!_shouldWaitEventToLoad)
            {
                LoadPreview();
            }
        }

        private void OnEnable()
        {
            if (_shouldWaitEventToLoad && _ability != null)
            {
                LoadPreview();
            }
        }

        private void LoadPreview()
        {
            if (_preview != null)
            {
                _preview.sprite = Resources.Load<Sprite>(_ability.PreviewPath);
            }
        }
    }
}
