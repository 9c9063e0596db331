/*
 * One unit tile in the barracks list. Initialize binds it to a unit, then it follows that unit's
 * level observable to refresh the level badge and blueprint counts, and it listens for the shared
 * selection event. Clicking broadcasts this tile's unit. Every tile, including this one, sets its
 * selected state by comparing that unit with its own, so the tiles act as one selection group.
 */
using Assets.Scripts.Common;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using ServerSide;
using ServerData;
using BaseScene;

namespace UI
{
    public class BarrackUnitItem : MonoBehaviour
    {
        public const string EVENT_UNIT_SELECTED = "BarrackUnitItem.Selected";
        
        [SerializeField]
        private GameObject _levelContainer;
        
        [SerializeField]
        private Text _level;
        
        [SerializeField]
        private Image _unitIcon;
        
        [SerializeField]
        private Image _blueprintIcon;
        
        [SerializeField]
        private Text _blueprintCount;
        
        [SerializeField]
        private Text _blueprintRequired;
        
        [SerializeField]
        private Animator _animator;

        private CompositeDisposable _subscriptions;

        public BaseUnits Unit { get; private set; }

        private void OnDisable()
        {
           Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        public void Initialize(BaseUnits unit)
        {
            Unit = unit;
            
            var level = unit.GetLevel();

            _unitIcon.sprite = AtlasManager.Load(unit.Icons.Barrack);
            
            // Dropping old subscriptions first lets a tile be re-initialized with another unit
            // without reacting to both. OnDisable also drops them, so a re-enabled tile needs
            // Initialize again.
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
                             {
                                 CommandsStreams.Main.Subscribe(EVENT_UNIT_SELECTED, new Callback<BaseUnits>(OnUnitSelected)),
                                 level.Subscribe(OnUnitLevelChanged)
                             };
        }
        
        private void OnUnitLevelChanged(int unitLevel)
        {
            bool unitCreated = Unit.GetCreationState() == BaseUnits.CreationState.Created;
            _levelContainer.SetActive(unitCreated);

            if (unitCreated)
            {
                // A level of 0 shows an empty label, and the badge stays hidden until the unit is
                // created.
                _level.text = unitLevel > 0 ? unitLevel.ToString() : string.Empty;
            }

            InitializeBluePrintInfos();
        }

        private void InitializeBluePrintInfos()
        {
            var userInfo = UserInfo.GetUserInfo();
            _blueprintIcon.sprite = Unit.UpgradeResource.LoadSmallIconSprite();
            
            var blueprintCodeString = Unit.UpgradeResource.Code.ToString();
            UserInfo.MoneyCount blueprintsInfo = userInfo.Money.Find(money => money.Code == blueprintCodeString);
            _blueprintCount.text = blueprintsInfo.Count.CurrentValue.ToString();

            var upgradeCost = Unit.GetUpgradeCost();
            // The required amount is the upgrade-cost entry whose currency code matches the
            // blueprint code. Without one, the error is logged and the required text and red state
            // keep their old values.
            UserInfo.MoneyCount requiredCount = upgradeCost.Find(money => money.MoneyType.Code.ToString() == blueprintCodeString);
            if (requiredCount == null)
            {
                Debug.LogError("Cant find in cost blueprints! Check settings");
                return;
            }
            _blueprintRequired.text = "/" + requiredCount.Count.CurrentValue;

            // Red when owned blueprints fall short, for example 3 owned against 5 required.
            _animator.SetBool("isRed", blueprintsInfo.Count.CurrentValue < requiredCount.Count.CurrentValue);
        }
        
        private void OnUnitSelected(BaseUnits unit)
        {
            var isSelected = Unit == unit;
            _animator.SetBool("isSelected", isSelected);
        }
        
        public void OnClick()
        {
            // The select sound plays only when this tile was not already selected, but the
            // selection is rebroadcast either way.
            if (!_animator.GetBool("isSelected"))
            {
                SoundManager.Action(SoundManager.ActionE.BarrackUnitSelect);
            }
            
            Select();
        }

        public void Select()
        {
            CommandsStreams.Main.OnNext(EVENT_UNIT_SELECTED, Unit);
        }
    }
}
