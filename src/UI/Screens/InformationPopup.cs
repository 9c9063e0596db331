/*
 * Shows a header and body text taken from a Content object in the context. The popup closes by
 * sending "UIManager.back" on the main command stream.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
    [UiScreen(Type = ScreenType.InformationPopup)]
    public class InformationPopup : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private Text _headerLabel;
        [SerializeField] private Text _bodyLabel;

        public void InitWithContext(object context)
        {
            var content = context.GetFromContext<Content>();
            SetContent(content.Header, content.Body);
        }

        /// <summary>
        /// Public, so callers holding the component can set the texts directly without building a
        /// context.
        /// </summary>
        public void SetContent(string header, string body)
        {
            _headerLabel.text = header;
            _bodyLabel.text = body;
        }


        public void Close()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
        }

        public class Content
        {
            public string Header;
            public string Body;
        }
    }
}
