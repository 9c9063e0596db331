/*
 * Opens the generic information popup on click. The header and body are the phrases for the two
 * inspector-set ids, looked up in Storage at click time and passed wrapped in a context.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using UnityEngine;

namespace UI.Screens
{
    public class InformationButton : MonoBehaviour
    {
        [SerializeField] private string _headerPhraseId;
        [SerializeField] private string _bodyPhraseId;

        public void OnClick()
        {
            var storage = Storage.GetStorage();

            var content = new InformationPopup.Content
            {
                Header = storage.GetPhrase(_headerPhraseId),
                Body = storage.GetPhrase(_bodyPhraseId)
            };            
            
            UIManager.OpenScreen(ScreenType.InformationPopup, Utils.WrapToContext(content));
        }
    }
}
