/*
 * Shows and handles the previous and next arrows that cycle through a filtered list of weapons. A
 * click does not change the selection itself. It wraps the neighbouring weapon and the same list
 * into a context and sends WeaponUpgradeScreen.eventUpdateContext; the upgrade screen handles that
 * event and then calls Init again with the new current weapon.
 */
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Screens.WeaponUpgrade
{
    public class WeaponUpgradeArrowController : MonoBehaviour
    {
        [SerializeField] private GameObject _next;
        [SerializeField] private GameObject _prev;
        private List<WeaponInfo> _filtredItems;
        private WeaponInfo _currentWeapon;

        public void Init(List<WeaponInfo> filtredItems, WeaponInfo currentWeapon)
        {
            _currentWeapon = currentWeapon;
            _filtredItems = filtredItems;

            // Arrows appear only when there are at least two weapons to cycle through.
            _next.SetActive(HasFiltredItems() && _filtredItems.Count > 1);
            _prev.SetActive(HasFiltredItems() && _filtredItems.Count > 1);
        }

        public void OnNext()
        {
            if (HasFiltredItems())
            {
                int currentIndex = _filtredItems.IndexOf(_currentWeapon);
                // Indices wrap around: with three weapons, next from index 2 is 0, and previous
                // from index 0 is (0 - 1 + 3) % 3 = 2. If the current weapon is not in the list,
                // IndexOf returns -1 and next goes to index 0.
                int nextIndex = (currentIndex + 1) % _filtredItems.Count;

                object config = Utils.WrapToContext(_filtredItems[nextIndex], _filtredItems);
                CommandsStreams.Main.OnNext("WeaponUpgradeScreen.eventUpdateContext", config);
            }
        }

        public void OnPrev()
        {
            if (HasFiltredItems())
            {
                int currentIndex = _filtredItems.IndexOf(_currentWeapon);
                int prevIndex = (currentIndex - 1 + _filtredItems.Count) % _filtredItems.Count;

                object config = Utils.WrapToContext(_filtredItems[prevIndex], _filtredItems);
                CommandsStreams.Main.OnNext("WeaponUpgradeScreen.eventUpdateContext", config);
            }
        }

        private bool HasFiltredItems()
        {
            return _filtredItems != null && _filtredItems.Count > 0;
        }
    }
}
