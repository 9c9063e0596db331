/*
 * Listens for the content-load command on the main command stream, works out which local game type
 * applies, and asks each configured PreloadedObject to preload itself for that type. The
 * subscription is created in Start and disposed in OnDestroy.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using ServerData;
using UnityEngine;
using Yarx;

namespace GamePlay
{
    public class PreloaderByGameMode : MonoBehaviour
    {
        [SerializeField] private List<PreloadedObject> _preloadedObjects;

        private CompositeDisposable _subscriptions;

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Start()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad)
            };
        }

        private void OnContentLoad(AcceptData data)
        {
            // With no list assigned, the event is ignored.
            if (_preloadedObjects == null)
            {
                return;
            }
            
            var localGame = Server.GetLocalGame();
            LocalGameType gameType = GetGameType(data.GameMode, localGame);

            foreach (PreloadedObject preloadedObject in _preloadedObjects)
            {
                preloadedObject.Preload(gameType, data);
            }
        }

        private LocalGameType GetGameType(GameMode gameMode, ILocalGame localGame)
        {
            // A known PvE type from the local game wins. The mode decides only when there is no
            // local game or it reports Unknown; e.g. COOP with no local game gives Terror, PVP
            // gives Duel, and any other mode stays Unknown.
            LocalGameType localGameType = localGame?.GetPveType() ?? LocalGameType.Unknown;
            if (localGameType == LocalGameType.Unknown)
            {
                if (gameMode == GameMode.COOP)
                {
                    localGameType = LocalGameType.Terror;
                }
                else if (gameMode == GameMode.PVP)
                {
                    localGameType = LocalGameType.Duel;
                }
            }

            return localGameType;
        }
    }
}
