/*
 * Keeps the Platz level labels in step with the base. Each label shows the level of the unit
 * placed in the base slot at the same position, and is hidden when that slot is empty. Labels
 * refresh on enable and on every BaseInfo.Update event, and their positions are handed to
 * PlatzManager once per enable.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using Yarx;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Polygon.Platz
{
    public class PlatzLabelManager : MonoBehaviour
    {
        [SerializeField] private Text[] _levelLabels;

        private CompositeDisposable _subscriptions;

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("BaseInfo.Update", OnBaseUpdated)
            };
            StartCoroutine(SetLabelsPosition());
            OnBaseUpdated();
        }

        private IEnumerator SetLabelsPosition()
        {
            // Waits until the end of the frame before handing the labels over for positioning.
            yield return new WaitForEndOfFrame();
            CommandsStreams.Main.OnNext("PlatzManager.SetLabelsPosition", _levelLabels);
        }

        private void OnBaseUpdated()
        {
            var userInfo = UserInfo.GetUserInfo();
            var info = userInfo.Base;
            var unitLvl = GeneratorUtils.GetPhrase(Storage.GetStorage(), "PlatzUnit_LvlNumber");
            for (var i = 0; i < _levelLabels.Length; i++)
            {
                var label = _levelLabels[i];
                var slotInfo = info[i];
                // A missing slot or a unit id of 0 counts as empty.
                if (slotInfo == null || slotInfo.UnitId == 0)
                {
                    label.enabled = false;
                }
                else
                {
                    var unit = userInfo.BaseUnits.List.Find(u => u.UnitId == slotInfo.UnitId);
                    // When no owned unit has that id, the label keeps whatever state it had.
                    if (unit != null)
                    {
                        label.enabled = true;
                        // The localized level phrase is formatted with the unit's level.
                        label.text = Utils.F(unitLvl, unit.Level);
                    }
                }
            }
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
