/*
 * Locks a set of buttons, and optionally drives an animator bool, until every configured unlock
 * condition reports completion. Once storage and the auth server arrive through the command
 * stream, it builds up to two conditions, item ownership and mission passage. It re-evaluates all
 * of them whenever any one publishes. OnDestroy releases the subscriptions first and then disposes
 * the conditions it created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.ButtonLocker
{
    public class UIButtonLocker : MonoBehaviour
    {
        [SerializeField] [Tooltip("если Id < 0 - условие не учитывается")]
        private int _itemIdCondition = -1;
        [SerializeField] [Tooltip("если Id < 0 - условие не учитывается")]
        private int _missionIdCondition = -1;

        [SerializeField] private Button[] _buttons;
        
        [SerializeField] private Animator _animator;
        
        [SerializeField] [Tooltip("должен быть тип bool")]
        private string _animatorStateName = "isLocked";
        

        private List<IUnlockCondtion> _conditions = new List<IUnlockCondtion>();
        private bool _isUnlocked;
        private CompositeDisposable _subscriptions = new CompositeDisposable();

        private void Start()
        {
            // The request carries a callback, and conditions are built only when that callback is
            // invoked with storage and server.
            CommandsStreams.Main.OnNext<Action<Storage, AuthServer>>("AuthServerBehaviour.getStorageAndServer", OnGetStorageAndServer);
        }

        private void OnGetStorageAndServer(Storage storage, AuthServer server)
        {
            UserInfo userInfo = server.UserInfo.CurrentValue;
            
            // Only ids greater than zero add a condition, so 0 is ignored as well as negative
            // values.
            if (_itemIdCondition > 0)
            {
                _conditions.Add(new ReceiveItemCondition(_itemIdCondition, userInfo));
            }
            if (_missionIdCondition > 0)
            {
                _conditions.Add(new PassMissionCondition(_missionIdCondition, storage, userInfo));
            }

            for (int i = 0; i < _conditions.Count; i++)
            {
                IUnlockCondtion condition = _conditions[i];

                _subscriptions.Add(condition.IsCompleted.Subscribe(isCompeted => OnConditionsStateChanged()));
            }
        }

        private void OnConditionsStateChanged()
        {
            // The published value is ignored. The state is recomputed from every condition's
            // CurrentValue, so one condition completing leaves the buttons locked while another is
            // still false.
            bool isUnlocked = _conditions.Count == 0 || _conditions.All(condition => condition.IsCompleted.CurrentValue);

            for (int i = 0; i < _buttons.Length; i++)
            {
                Button button = _buttons[i];
                button.interactable = isUnlocked;
            }

            if (_animator != null)
                _animator.SetBool(_animatorStateName, isUnlocked);
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            
            for (int i = 0; i < _conditions.Count; i++)
            {
                IUnlockCondtion condition = _conditions[i];
                condition.Dispose();
            }
        }
    }
}
