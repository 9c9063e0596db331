/*
 * Name plate for one player on the result pedestal. Initialize shows the name, premium badge and
 * flag. Awake caches the Canvas and RectTransform so positioning code can read them.
 */
using UI.Screens.FightLoadingPvp;
using Network;
using UnityEngine;
using UnityEngine.UI;

namespace Duel
{
    public class DuelPlayerLabel : MonoBehaviour
    {
#pragma warning disable 649

        [SerializeField] private Text _playerName;
        [SerializeField] private Image _flag;
        [SerializeField] private GameObject _premium;
#pragma warning restore 649

        public Canvas Canvas { get; private set; }
        public RectTransform RectTransform { get; private set; }

        private void Awake()
        {
            Canvas = GetComponentInParent<Canvas>();
            // The as cast yields null if the object has a plain Transform rather than a
            // RectTransform.
            RectTransform = transform as RectTransform;
        }

        public void Initialize(AcceptData.Player player)
        {
            _playerName.text = player.Username;
            _premium.SetActive(player.HasPremium);
            // Groups.Blue is passed whatever the player's own group is.
            _flag.sprite = FlagUtils.GetFlagSprite(player.Country, Groups.Blue);
        }
    }
}
