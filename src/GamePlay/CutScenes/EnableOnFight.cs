/*
 * On each game start, if the fight index is in FightIndexes, activates every object in the enable
 * list and deactivates every object in the disable list. Null entries are skipped, and a null
 * index list does nothing. The subscription exists only while the component is enabled.
 */
using System.Collections.Generic;
using Network;
using UnityEngine;

namespace GamePlay.CutScenes
{
    public class EnableOnFight : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> _enableList;

        [SerializeField]
        private List<GameObject> _disableList;

        [SerializeField, HideInInspector]
        private List<int> _fightIndexes;

        private Yarx.CompositeDisposable _subscriptions;

        public List<int> FightIndexes
        {
            get { return _fightIndexes; }
            set { _fightIndexes = value; }
        }

        private void OnEnable ()
        {
            _subscriptions = new Yarx.CompositeDisposable ()
            {
                CommandsStreams.Main.Subscribe<StartGameData> ("Connector.startGame", OnStartGame),
            };
        }

        void OnDisable ()
        {
			Assets.Scripts.Common.Utils.DisposeAndSetNull( ref _subscriptions );
        }

        private void OnStartGame (StartGameData data)
        {
            // A fight index absent from the list leaves every object as it is.
            if ( _fightIndexes == null || !_fightIndexes.Contains( data.FightIndex ) )
            {
                return;
            }

            foreach (var gameObject in _enableList)
            {
                if ( gameObject != null )
                {
                    gameObject.SetActive( true );
                }
            }

            // The disable list runs after the enable list, so an object that appears in both ends
            // up inactive.
            foreach ( var gameObject in _disableList )
            {
                if ( gameObject != null )
                {
                    gameObject.SetActive( false );
                }
            }
        }
    }
}
