/*
 * Shows at most one mine on the globe: the attacked mine whose attack started most recently. The
 * base collection offers each mine through TryAddPoint, which never creates a point and only
 * subscribes to that mine's attacked flag. Every flag change re-runs UpdateAttackedMines, which
 * picks the latest attacked mine, adds its point, and removes the previous mine's point. Removing
 * a mine from the list also disposes its subscription. Clear drops all subscriptions and the
 * current mine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using Yarx.Subjects;

namespace UI.Screens.BaseMission
{
    public sealed class MinePointsCollection : GlobePointsCollection<MineInfo>
    {
        // private fields ////////////////////////////////////////////////////

        private readonly Dictionary<MineInfo, IDisposable> _minesSubscriptions = new Dictionary<MineInfo, IDisposable>();

        /// <summary>
        /// The only mine whose point is on the globe, or null when none is attacked.
        /// </summary>
        private MineInfo _currentAttackedMine;

        // public methods ////////////////////////////////////////////////////

        public MinePointsCollection(UserInfo userInfo, Storage storage, GlobeView globeView, ReactiveList<MineInfo> reactiveCollection)
            : base(userInfo, storage, globeView, reactiveCollection) { }

        protected override int GetPointId(MineInfo element)
        {
            return element.GlobePointId;
        }

        protected override bool TryAddPoint(GlobePoints storagePoint, MineInfo element, out GlobePoint globePoint)
        {
            // Each mine is subscribed once, however often it is offered.
            if (!_minesSubscriptions.ContainsKey(element))
            {
                _minesSubscriptions[element] = element.AttackInformation.IsAttacked.Subscribe(_ => UpdateAttackedMines());
            }

            // No point is created when a mine is offered; it appears only once the mine is
            // attacked.
            globePoint = null;
            return false;
        }

        // private methods ///////////////////////////////////////////////////

        private void UpdateAttackedMines()
        {
            IEnumerable<MineInfo> attackedMines = _userInfo.Mines.Points.Where(mi => mi.AttackInformation.IsAttacked.CurrentValue);

            if (attackedMines.Any())
            {
                // Among attacked mines, the one with the latest AttackTimeStart wins, as in
                // GlobeWidget.TryGetTargetPoint.
                MineInfo attackedMine = attackedMines.OrderByDescending(mi => mi.AttackInformation.AttackTimeStart).First();

                // If the winner has not changed, the existing point is kept and nothing is
                // rebuilt.
                if (_currentAttackedMine != attackedMine)
                {
                    GlobePoints storagePoint = _storage.GlobePoints[attackedMine.GlobePointId];
                    // The new point is added before the old one is cleared, so the collection is
                    // not briefly empty while a mine is attacked.
                    AddPoint(attackedMine, _globeView.AddPoint(storagePoint, attackedMine));

                    ClearCurrentAttackedMine();

                    _currentAttackedMine = attackedMine;
                }
            }
            else
            {
                ClearCurrentAttackedMine();
            }
        }

        private void ClearCurrentAttackedMine()
        {
            if (_currentAttackedMine == null) { return; }

            // base.RemovePoint is called directly so the override does not dispose the mine's
            // subscription. The mine can then show again when it is next attacked.
            base.RemovePoint(_currentAttackedMine);
            _currentAttackedMine = null;
        }

        protected override void RemovePoint(MineInfo element)
        {
            base.RemovePoint(element);
            // The override also drops the subscription, because the mine itself has left the list.
            _minesSubscriptions[element].Dispose();
            _minesSubscriptions.Remove(element);
        }

        protected override void Clear()
        {
            base.Clear();
            
            foreach (var subscription in _minesSubscriptions.Values)
            {
                subscription.Dispose();
            }
            _minesSubscriptions.Clear();
            
            _currentAttackedMine = null;
        }
    }
}
