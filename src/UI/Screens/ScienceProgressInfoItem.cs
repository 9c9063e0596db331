/*
 * Shows a Technology as an icon sprite loaded from its Picture through AtlasManager and a title
 * text.
 */
using ServerData;
using Tools;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 649

namespace UI.Screens {
    public class ScienceProgressInfoItem : MonoBehaviour {
        [SerializeField] private Image _icon;
        [SerializeField] private Text _title;
        
        public void Init(Technology technology) {
            // Re-enables an entry hidden earlier by SetActive(false).
            SetActive(true);
            _icon.sprite = AtlasManager.Load(technology.Picture);
            _title.text = technology.Title;
        }

        public void SetActive(bool enable) {
            gameObject.SetActive(enable);
        }
    }
}
