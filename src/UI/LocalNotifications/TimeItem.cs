/*
 * Row view for one hour in TimeScroll. InitWithContext unwraps a TimeAdapterItem, keeps its hour
 * for CenterItem checks and writes its label into the first Text found under the row.
 */
namespace UI.LocalNotifications
{
    using Assets.Scripts.Common;

    using UnityEngine;
    using UnityEngine.UI;

    public class TimeItem : MonoBehaviour, IInitWithContext
    {
        public int Hour { get; private set; }

        public Text Text;

        public void InitWithContext(object context)
        {
            TimeAdapter.TimeAdapterItem item = Utils.GetFromContext<TimeAdapter.TimeAdapterItem>(context);
            this.Hour = item.Hour;
            this.GetComponentInChildren<Text>().text = item.TimeString;
        }
    }   
}
