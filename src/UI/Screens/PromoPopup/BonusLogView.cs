/*
 * Base for reward row views: it keeps the entry being shown and defines the event name that
 * requests the next row.
 */
using ServerSide.Responces;
using UnityEngine;

namespace UI.Screens.PromoPopup
{
    public abstract class BonusLogView : MonoBehaviour
    {
        public const string EVENT_SHOW_NEXT = "BonusLogView.eventShowNext";

        protected BonusLogItem _bonusLog;

        public virtual void Initialize(BonusLogItem bonusLog)
        {
            _bonusLog = bonusLog;
        }
    }
}
