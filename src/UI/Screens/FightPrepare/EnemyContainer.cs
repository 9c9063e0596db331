/*
 * Shows information about a battle's enemies, with the battle taken from a context object. Setup
 * runs once there is both a context and an enabled object: InitWithContext runs it at once when
 * active, otherwise OnEnable does. Setup points the character view camera at the raw image,
 * subscribes to selection and model loading events, fills the enemy list and selects its first
 * row. With selectable rows, that selection comes back as the selected event and fills in the name
 * and armor indicator. OnDisable clears the context, so the screen needs a new one before it shows
 * again.
 */
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.FightPrepare
{
    [UiScreen(Type = ScreenType.EnemiesInformation)]
    public class EnemyContainer : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private EnemiesList _enemiesList;
        [SerializeField] private Text _enemyName;
        [SerializeField] private GameObject _armorIndicator;
        [SerializeField] private RawImage _enemyRawImage;
        private CompositeDisposable _subscriptions;
        private object _context;
        
        public void InitWithContext(object context)
        {
            _context = context;
            if (isActiveAndEnabled)
            {
                Initialize();
            }
        }

        private void OnLoadingStarted()
        {
        }

        private void OnLoadingFinished(GameObject loadedModel)
        {
            loadedModel.transform.parent = loadedModel.transform;
        }

        private void OnEnable()
        {
            if (_context != null)
            {
                Initialize();
            }
        }

        
        private void Initialize()
        {
            // OnEnable already checks the context, but InitWithContext may pass a null context
            // while active.
            if (_context == null)
            {
                return;
            }

            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventSetCameraTarget", _enemyRawImage,
                ScreenType.EnemiesInformation);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Units>("EnemyItem.Selected", OnItemSelected),
                CommandsStreams.Main.Subscribe<GameObject>("BotModelLoader.OnLoadingFinished", OnLoadingFinished),
                CommandsStreams.Main.Subscribe("BotModelLoader.OnLoadingStarted", OnLoadingStarted),
            };

            var battle = _context.GetFromContext<Fight.Battle>();
            // Without a battle the list keeps its earlier rows, and SelectFirst acts on those.
            if (battle != null)
            {
                _enemiesList.Initialize(battle);
            }

            _enemiesList.SelectFirst();
        }

        private void OnDisable()
        {
            _context = null;
            Utils.DisposeAndSetNull(ref _subscriptions);
            // Undoes the camera target set during setup.
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
        }

        private void OnItemSelected(Units unit)
        {
            _enemyName.text = unit.Title;
            _armorIndicator.SetActive(unit.Armored);
        }
    }
}
