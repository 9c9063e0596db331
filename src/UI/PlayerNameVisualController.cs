/*
 * Shows the enemy player's name from each content-load event in a Text field, subscribing in
 * OnEnable and disposing in OnDestroy.
 */
using Assets.Scripts.Common;
using Network;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Extentions;

namespace UI
{
    public class PlayerNameVisualController : MonoBehaviour
    {
        [SerializeField] private Text _playerName;
        private CompositeDisposable _subscriptions;

        private void OnEnable()
        {
	        // Subscribes on every enable, disposing any previous subscription first.
	        Utils.DisposeAndSetNull(ref _subscriptions);
	        _subscriptions = new CompositeDisposable
	        {
		        CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnAcceptData),
	        };
        }

        /// <summary>
        /// Writes EnemyPlayerName exactly as received.
        /// </summary>
        private void OnAcceptData(AcceptData acceptData)
        {
	        SetText(acceptData.EnemyPlayerName);
        }

		private void SetText(string text)
        {
            _playerName.text = text;
        }

        /// <summary>
        /// The subscription stays active while the component is disabled and is released only here.
        /// </summary>
        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
