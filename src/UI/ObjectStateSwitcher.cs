/*
 * Toggles the active state of groups of objects when the Mecanim broadcaster sends the
 * "SwitchSceneObjectState" event from an item's event object. When disabled, it restores the
 * states recorded at Start. Start records those states, OnEnable subscribes to the broadcaster
 * command, and OnDisable restores the objects and then releases the subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using Yarx;

namespace UI
{
    /// <summary>
    ///     Component switch state of objects with special mecanim event.
    /// </summary>
    public class ObjectStateSwitcher : MonoBehaviour
    {
        [SerializeField]
        private List<Item> _items;

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Records each object's starting activeSelf so OnDisable can put it back;
        /// ObjectsStates indices must line up with Objects.
        /// </summary>
        private void Start()
        {
            for (var i = 0; i < _items.Count; i++)
            {
                for (var j = 0; j < _items[i].Objects.Count; j++)
                {
                    // Values are appended, so the list should be empty before Start for entry j to
                    // match Objects[j].
                    _items[i].ObjectsStates.Add(_items[i].Objects[j].activeSelf);
                }
            }
        }

        private void OnEnable()
        {
            // A new composite is made on every enable; the previous one was disposed in OnDisable.
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(
                CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent",
                    OnMecanimEvent));
        }

        private void OnDisable()
        {
            for (var i = 0; i < _items.Count; i++)
            {
                for (var j = 0; j < _items[i].Objects.Count; j++)
                {
                    // Restores the state recorded in Start. For example, an object that started
                    // active and was toggled once becomes active again.
                    _items[i].Objects[j].SetActive(_items[i].ObjectsStates[j]);
                }
            }

            _subscriptions.Dispose();
        }

        private void OnMecanimEvent(string mecanimEvent, GameObject source)
        {
            // Every other Mecanim event name is ignored.
            if (mecanimEvent != "SwitchSceneObjectState")
            {
                return;
            }

            _items.ForEach(item =>
            {
                // Compares the event source to the item's event object by reference, so only items
                // bound to the broadcasting object react.
                if (source != item.EventObject)
                {
                    return;
                }

                // Each object flips on its own: active ones become inactive and inactive ones
                // become active, so objects with mixed states stay mixed.
                item.Objects.ForEach(innerObject => { innerObject.SetActive(!innerObject.activeSelf); });
            });
        }

        [System.Serializable]
        public class Item
        {
            public GameObject EventObject;
            public List<GameObject> Objects;
            public List<bool> ObjectsStates;
        }
    }
}
