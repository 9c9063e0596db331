/*
 * Hides its game object when a connection is made in the configured game mode (PVP by default). It
 * never shows the object again, and it releases the subscription on destroy.
 */
using System;
using UnityEngine;
using Yarx;
using Assets.Scripts.Common;

namespace UI
{
    public class HideInGameMode : MonoBehaviour
    {
        private CompositeDisposable _subscriptions;
        [SerializeField] private GameMode _hideInGameMode = GameMode.PVP;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GameMode>("Connector.connect", OnConnect));
        }

        private void OnConnect(GameMode mode)
        {
            if (mode == _hideInGameMode)
            {
                gameObject.SetVisible(false);
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
