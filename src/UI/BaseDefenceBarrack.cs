/*
 * Shows the base-defence barrack: a pooled list of every base unit sorted by Order, plus the
 * chosen unit's model, stats, upgrade price and button state. On each enable it rebuilds the list,
 * hooks the close button and camera, subscribes to selection, money and upgrade events, then
 * reselects the last unit or the first one. Every event goes through OnUnitSelected, which sets
 * _selected; ShowPrice and OnUpgradeClick read that shared state. OnDisable undoes the hooks and
 * disposes the subscriptions.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using Yarx;
using ServerSide.Commands;
using UI.Screens;
using UI.Screens.Common;
using UI.Screens.FightPrepare;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;

namespace UI
{
    [UiScreen(Type = ScreenType.BaseDefenceBarrack)]
    public class BaseDefenceBarrack : MonoBehaviour
    {
        /// <summary>
        /// Command-stream event that makes an open barrack refresh its selected unit through
        /// UpdateScreenState.
        /// </summary>
        public const string EVENT_UNIT_UPGRADED = "BaseDefenceBarrack.UnitUpgraded";

        [SerializeField] private     RawImage                       _background;
        [SerializeField] private     RectTransform                  _unitPlaceholder;
        [SerializeField] private     Animator                       _animator;
        [SerializeField] private     MonoBehaviourPool<BarrackUnitItem> _barackUnitsPool;
        [SerializeField] private     Transform                          _barackUnitsParent;
        [SerializeField] private     BarrackUnitItem                    _barrackUnit;
        [SerializeField] private     ContainerManager                   _priceContainer;
        [SerializeField] private     BarrackUnitStats                   _unitStats;
        
        private                      CompositeDisposable            _subscriptions;
        /// <summary>
        /// The unit shown in the detail panel; it is kept across disable and enable so the same
        /// unit is reselected, and only OnCloseClick clears it.
        /// </summary>
        private                      BaseUnits                      _selected;


        private void Awake()
        {
            // Replaces any serialized pool with one built from the _barrackUnit template under
            // _barackUnitsParent.
            _barackUnitsPool = new MonoBehaviourPool<BarrackUnitItem>(_barrackUnit, _barackUnitsParent, 4);
            AddUnitItems();
        }

        private void AddUnitItems()
        {
            // Releasing first means the calls from both Awake and OnEnable reuse items instead of
            // adding a second set.
            _barackUnitsPool.ReleaseAll();
            var storage = Storage.GetStorage();
            var units = storage.BaseUnits.Values.OrderBy(v => v.Order).ToList();
            for (var i = 0; i < units.Count; i++)
            {
                var unit = units[i];
                var item = _barackUnitsPool.Take();
                item.Initialize(unit);
                // The sibling index follows the sorted position, so Order decides the on-screen
                // sequence even when reused items come back in another order.
                item.transform.SetSiblingIndex(i);
            }
        }

        private void OnEnable()
        {
            CommandsStreams.Main.OnNext<Action>("CloseButton.SetCloseCallback", OnCloseClick);
            CommandsStreams.Main.OnNext<RawImage, ScreenType>("FightPrepareCharacterView.eventSetCameraTarget", _background, ScreenType.BaseDefenceBarrack);
            AddUnitItems();
            // Money and upgrade events both re-run the selection handler for the current unit, so
            // price and button state follow resource changes without a new click.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<BaseUnits>(
                    "BarrackUnitItem.Selected", OnUnitSelected),
                CommandsStreams.Main.Subscribe(
                    "UserInfo.MoneyUpdated", UpdateScreenState),
                CommandsStreams.Main.Subscribe(EVENT_UNIT_UPGRADED, UpdateScreenState)
            };
            // The subscriptions exist before Select is called, so any selection event it raises
            // reaches OnUnitSelected.
            var unit = _barackUnitsPool.UsedItems.FirstOrDefault(u => u.Unit == _selected);
            if (unit != null)
                unit.Select();
            else
                _barackUnitsPool.UsedItems.First().Select();
        }

        private void OnCloseClick()
        {
            // Clearing the selection makes the next opening start on the first unit instead of the
            // last viewed one.
            _selected = null;
            CommandsStreams.Main.OnNext("UIManager.back");
        }

        private void UpdateScreenState()
        {
            OnUnitSelected(_selected);
        }

        private void OnUnitSelected(BaseUnits selected)
        {
            _selected = selected;
            CommandsStreams.Main.OnNext<ScreenType, string, RectTransform>("FightPrepareCharacterView.eventSetItemModel", ScreenType.BaseDefenceBarrack, selected.PrefabPath.Unit, _unitPlaceholder); 
            var unit = _selected;
            // The animator receives the creation state and the upgrade state as enum parameters,
            // and the squad and button visuals come from them.
            Common.AnimatorUtils.SetEnum(_animator, "SquadState", unit.GetCreationState());
            Common.AnimatorUtils.SetEnum(_animator, "BtnState", unit.GetUpgradeState());
            _unitStats.Initialize(_selected);
            ShowPrice(_selected);
        }

        private void OnDisable()
        {
            CommandsStreams.Main.OnNext<Action>("CloseButton.SetCloseCallback", null);
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void ShowPrice(BaseUnits unit)
        {
            // Clearing first leaves the container empty for a null or fully upgraded unit.
            _priceContainer.Clear();
            if (unit == null)
                return;
            if (_selected.GetUpgradeState() != BaseUnits.UpgradeState.MaxUpgraded)
            {
                var price = _selected.GetUpgradeCost();
                // Costs are listed by MoneyType.Ord; money.Code must parse as an int, otherwise
                // int.Parse throws FormatException.
                _priceContainer.FillWithItems<ServerSide.UserInfo.MoneyCount, ResourceItem>(price.OrderBy(count => count.MoneyType.Ord), (money, item) =>
                {
                    item.Initialize(int.Parse(money.Code), money.Count.CurrentValue, true);
                });
            }
        }

        [UsedImplicitly]
        public void OnUpgradeClick()
        {
            if (_selected == null)
                return;
            // Only ReadyToUpgrade sends a command. NotEnoughBlueprints and any state not checked
            // here, such as MaxUpgraded, do nothing, and NotEnoughResources opens a screen showing
            // the cost.
            var state = _selected.GetUpgradeState();
            if (state == BaseUnits.UpgradeState.NotEnoughBlueprints)
                return;
            if (state == BaseUnits.UpgradeState.NotEnoughResources)
            {
                var context = Utils.WrapToContext(new object[]
                {
                    _selected.GetUpgradeCost()
                });
                UIManager.OpenScreen(ScreenType.NotEnoughResources, context, false);
                return;
            }
            if (state != BaseUnits.UpgradeState.ReadyToUpgrade)
                return;
            GameCommandBase command;
            // A unit that is already created is levelled up; one not yet created gets a create
            // command for the same id.
            if (_selected.GetCreationState() == BaseUnits.CreationState.Created)
            {
                command = new BaseDefenceUnitLevelUpCommand(_selected.Id);
            }
            else
            {
                command = new BaseDefenceUnitCreateCommand(_selected.Id);
            }
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
            // The animation trigger fires right after the command is queued, without waiting for a
            // server reply.
            _animator.SetTrigger("Animate");
        }
    }
}
