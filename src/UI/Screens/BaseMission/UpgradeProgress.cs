/*
 * Draws a seven-cell progress bar from a current and a maximum level. Cells come from a pool
 * created on first use, and each is marked received, current or not received.
 */
using System;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    [Serializable]
    public class UpgradeProgress
    {
        private const int CountCells = 7;
        [SerializeField]
        private GameObject _progressRoot;
        [SerializeField]
        private UpgradeProgressCell _progressCell;

        /// <summary>
        /// Built on the first Initialize; later calls release the same cells and reuse them.
        /// </summary>
        private MonoBehaviourPool<UpgradeProgressCell> _upgradeCells;

        public void Initialize(int currentLevel, int maxLevel)
        {
            _progressRoot.SetActive(true);
            if (_upgradeCells == null)
                _upgradeCells = new MonoBehaviourPool<UpgradeProgressCell>(_progressCell, _progressRoot.transform, CountCells);
            else
                _upgradeCells.ReleaseAll();

            const float radictalCoefficient = 1 / (float) CountCells;
            // Maps the level onto seven cells: currentLevel 5 of maxLevel 10 gives 5 / (10 / 7) ≈
            // 3.5, truncated to 3. Cells 0–2 are then received, cell 3 is current and cells 4–6
            // are not received. At 7 or more, every cell is received and none is current.
            var activeCount = (int)(currentLevel / (maxLevel * radictalCoefficient));

            for (var i = 0; i < CountCells; i++)
            {
                var cell = _upgradeCells.Take();
                // The sibling index follows the loop index, so the on-screen order matches the
                // computed states whatever order the pool returns.
                cell.transform.SetSiblingIndex(i);
                var state = GetCellState(i, activeCount); 
                cell.SetState(state);
            }
        }

        private static UpgradeProgressCell.State GetCellState(int cellIndex, int currentActiveCell)
        {
            if (cellIndex < currentActiveCell)
                return UpgradeProgressCell.State.Received;

            return cellIndex == currentActiveCell ?
                UpgradeProgressCell.State.Current :
                UpgradeProgressCell.State.NotReceived;
        }

        public void Disable()
        {
            _progressRoot.SetActive(false);
            if (_upgradeCells != null)
            {
                _upgradeCells.ReleaseAll();
            }
        }
    }
}
