/*
 * Shows particle and material effects when named events arrive, but only on clients: on a server
 * every entry point returns early. An item is triggered either by an animator event through
 * EventHandler or by a command stream event, subscribed in OnEnable, whose GameObject payload is
 * this object. A match calls ShowMainAndChildEffects, which runs ShowEffect on every EffectTrigger
 * in the hierarchy, this one included; there, each item with that event name spawns its particles
 * and applies its material settings. Awake backs up the materials once and OnEnable puts them back
 * before subscribing.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay
{
    public class EffectTrigger : MonoBehaviour, IMecanimEventReceiver
    {
        [SerializeField] private Item[] _items;

        private Yarx.CompositeDisposable _subscriptions;

        public void Awake()
        {
            if (NetworkServer.active)
                return;
            
            // Init builds each item's effect shower and material backup once; on a server neither
            // is created.
            foreach (Item item in _items)
                item.Init(gameObject);
        }

        private void OnEnable()
        {
            if (NetworkServer.active)
                return;
            
            foreach (Item item in _items)
            {
                // Materials changed by an earlier effect are restored before new events can
                // arrive.
                item.Reset();
            }

            _subscriptions = new Yarx.CompositeDisposable();
            foreach (Item item in _items)
            {
                if (item.IsMecanimEvent)
                    continue;
                
                // Each stream item gets its own subscription, and the lambda passes that item's
                // name to the shared handler.
                var eventName = item.EventName;
                _subscriptions.Add(
                    CommandsStreams.Main.Subscribe<GameObject>(
                        eventName, go => OnReceiveEvent(eventName, go)));
            }
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void ShowMainAndChildEffects(string eventName)
        {
            // GetComponentsInChildren includes this component itself, so its own items run along
            // with those of its children.
            var triggers = GetComponentsInChildren<EffectTrigger>();
            foreach (var trigger in triggers)
            {
                trigger.ShowEffect(eventName);
            }
        }

        public void ShowEffect(string eventName)
        {
            foreach (Item item in _items)
            {
                if (item.EventName == eventName)
                {
                    item.ShowEffect(this);
                }
            }
        }

        public void EventHandler(string eventName)
        {
            if(NetworkServer.active)
                return;

            // If two animator items share an event name, the whole chain runs once for each of
            // them, so matching effects show twice.
            foreach (Item item in _items)
            {
                if (!item.IsMecanimEvent)
                    continue;
                
                if (eventName == item.EventName)
                {
                    ShowMainAndChildEffects(eventName);
                }
            }
        }

        private void OnReceiveEvent(string eventName, GameObject sourceGameObject)
        {
            // Only events whose payload is this very object count; a null payload is ignored.
            if(sourceGameObject == null || gameObject != sourceGameObject)
                return;

            // Stream items that share a name trigger the chain once per matching item, just as in
            // EventHandler.
            foreach (Item item in _items)
            {
                if (eventName == item.EventName)
                {
                    ShowMainAndChildEffects(eventName);
                }
            }
        }

        [Serializable]
        public class Item
        {
            public string EventName
            {
                get { return _eventName; }
            }

            public bool IsMecanimEvent
            {
                get { return _isMecanimEvent; }
            }
            
            [SerializeField] private TargetMaterialsSettings[] _materials;
            [SerializeField] private bool _isMecanimEvent;
            [SerializeField] private string _eventName;
            [SerializeField] private EffectShower.EffectSettings[] _particles = new EffectShower.EffectSettings[0];
            private EffectShower _effectShower;
            
            /// <summary>
            /// Each item has its own processor and backup, so restoring one item does not touch
            /// renderers that only other items list.
            /// </summary>
            private MaterialSettingsProcessor _materialProcessor = new MaterialSettingsProcessor();
            private MaterialsBackup _materialBackup = new MaterialsBackup();
            
            public void Init(GameObject gameObject)
            {
                // Particles attach at this object's children tagged DeathFxAttachPoint.
                _effectShower = new EffectShower(gameObject, "DeathFxAttachPoint");
                // The backup is taken only on the first call; later calls keep the first snapshot.
                _materialBackup.MadeBackup(_materials);
            }
            
            public void Reset()
            {
                _materialBackup.Reset();
            }

            public void ShowEffect(MonoBehaviour coroutineHolder)
            {
                _effectShower.ShowParticles(_particles);
                foreach (var material in _materials)
                {
                    _materialProcessor.Process(coroutineHolder, material);
                }
            }

            /// <summary>
            /// Builds an item in code; it still needs Init before ShowEffect, since the shower is
            /// created there.
            /// </summary>
            public static EffectTrigger.Item Create(
                TargetMaterialsSettings[] materials, 
                bool isMecanimEvent, 
                string eventName, 
                EffectShower.EffectSettings[] particles)
            {
                return new Item()
                {
                    _materials = materials,
                    _isMecanimEvent = isMecanimEvent,
                    _eventName = eventName,
                    _particles = particles,
                };
            }
        }
    }
}
