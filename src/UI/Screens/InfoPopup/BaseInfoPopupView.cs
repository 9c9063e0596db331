using Assets.Scripts.Common;
using UI.Screens.Chests;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.InfoPopup
{
    /// <summary>
    /// Base for the info popups. Each popup fills _title and _image from the context in
    /// InitWithContext.
    /// </summary>
    public class BaseInfoPopupView : MonoBehaviour, IInitWithContext
    {
        [SerializeField] protected Text _title;
        [SerializeField] protected Image _image;

        public virtual void InitWithContext(object context) { }

        /// <summary>
        /// A popup opened from a popup item gets the item's own context inside an
        /// InformationPopupContext; any other context is returned as it came.
        /// </summary>
        public static object GetNeededContext(object context)
        {
            var informationPopupContext = Utils.GetFromContext<InformationPopupContext>(context);
            return informationPopupContext != null ? informationPopupContext.Context : context;
        }

        /// <summary>
        /// A touch anywhere goes back through the main command stream.
        /// </summary>
        public void OnTouch()
        {
            CommandsStreams.Main.OnNext("UIManager.back");
        }
    }
}
