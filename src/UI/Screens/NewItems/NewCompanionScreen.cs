/*
 * Popup that shows a newly received companion's title, description, image and grade icon taken
 * from the context Item, and sends a back event to close.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.NewItems
{
    [UiScreen(Type = ScreenType.NewCompanionPopup)]
    public class NewCompanionScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField] protected Text _title;
        [SerializeField] protected Image _image;
        [SerializeField] Text _description;
        [SerializeField] Image _grade;

        public virtual void InitWithContext(object context)
        {
            var companion = Utils.GetFromContext<Item>(context);

            _title.text = companion.Title;
            // GetComponentsInChildren includes the title itself, so every Text under it, such as a
            // shadow or outline copy, shows the same name.
            foreach (var label in _title.GetComponentsInChildren<Text>())
            {
                label.text = companion.Title;
            }
            
            _description.text = companion.Description;
            _image.sprite = StorageAtlasExt.LoadSprite(companion);
            _grade.sprite = StorageAtlasExt.LoadIconSprite(companion.TypeAsCompanion().Class);
        }

        public void Close()
        {
            // Closing goes through the UI manager's back navigation rather than deactivating the
            // screen directly.
            CommandsStreams.Main.OnNext(UIManager.EVENT_BACK);
        }
    }
}
