/*
 * Shows the number of extra free chest openings in the active chest event, e.g. "+2", and sets the
 * animator's isBonus flag. With no active event or a count of zero, the text is cleared and the
 * flag is off.
 */
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;

namespace UI.Screens.Chests
{
    /// <summary>
    /// Indicator about free chest opening bonuses for player
    /// </summary>
    public class FreeOpenChestBonusIndicator : MonoBehaviour
    {
        [SerializeField]
        private Animator _bonusAnimator;

        [SerializeField]
        private Text _bonusOpenCount;

        private void Awake()
        {
            // Stays subscribed for the object's whole life, not only while enabled; OnEnable
            // refreshes again to catch updates.
            CommandsStreams.Main.Subscribe("Events.EventsUpdated", OnEventsUpdated)
                .WhileAlive(this);
        }

        private void OnEnable()
        {
            OnEventsUpdated();
        }

        private void OnEventsUpdated()
        {
            var events = ServerSide.UserInfo.GetUserInfo().Events;
            var hasBonus = events.HasActiveChestEvents && events.ActiveChestEvent.BonusOpenChest > 0;
            _bonusOpenCount.text = hasBonus ? "+" + events.ActiveChestEvent.BonusOpenChest : string.Empty;
            _bonusAnimator.SetBool("isBonus", hasBonus);
        }
    }
}
