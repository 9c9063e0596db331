/*
 * Shows the local player's health as a masked bar with a numeric "current / max" label, spawns a
 * pooled strip for each hit, and places a marker at the health level the selected medkit would
 * reach. Server commands arrive through CommandsStreams subscriptions made in Awake, and all of
 * them are disposed in OnDestroy. Hit and set-health events move the bar, and each move pushes the
 * health fraction into _userHealthPercent. A combined stream adds that fraction to the selected
 * medkit's restore fraction and positions MedkitLine. Consumable events fill the medkit views,
 * pick the selected kit, and show or hide the line; a click on a kit view sends a use request.
 */
using System.Collections.Generic;
using Network;
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Extentions;
using ItemBattlePropertiesFirstAidKit = ServerData.Item.ItemBattle.ItemBattlePropertiesFirstAidKit;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay.BattleHUD
{
    public class PlayerHealthBar : MonoBehaviour
    {
        /// <summary>
        /// Message code passed to "Connector.sendMessage" when asking to use a consumable.
        /// </summary>
        private const short USE_CONSUMABLE_MESSAGE = 1088;

        public GameObject PortionLostPrefab;
        public GameObject PortionAddPrefab;
        [SerializeField] private GameObject _hpArea;
        [SerializeField] private RectTransform _barImge;
        [SerializeField] private RectTransform _barMask;
        public RectTransform BackgroundRect;
        public RectTransform MedkitLine;
        public Text HealthText;

        /// <summary>
        /// Pooled strips spawned by OnHpChanged; an entry can be reused once its game object is
        /// inactive again.
        /// </summary>
        private readonly List<HealthPortionLost> _poolHealthPortionLost = new List<HealthPortionLost>();
        private readonly List<HealthPortionLost> _poolHealthPortionAdd = new List<HealthPortionLost>();


        /// <summary>
        /// Returns an inactive pooled strip from the list chosen by the lost flag, or instantiates
        /// a new one from the matching prefab when none is free; the result is always activated
        /// before it is returned.
        /// </summary>
        private HealthPortionLost GetHealthPortionLostFromPool(bool lost = true)
        {
            var listPool = lost ? _poolHealthPortionLost : _poolHealthPortionAdd;

            var result = listPool.Find(x => !x.gameObject.activeSelf);

            if (result == null)
            {
                var newObject = Instantiate(lost ? PortionLostPrefab : PortionAddPrefab);
                // Parenting with worldPositionStays false keeps the prefab's local layout under
                // the mask's parent, beside the bar.
                newObject.transform.SetParent(_barMask.transform.parent, false);
                var script = newObject.GetComponent<HealthPortionLost>();
                listPool.Add(script);
                result = script;
            }

            result.gameObject.SetActive(true);

            return result;
        }

        /// <summary>
        /// Absolute max HP, set from user info and from hit data; it is the divisor for damage
        /// widths and for the medkit restore fraction.
        /// </summary>
        private int _playerMaxHealth;
        private CompositeDisposable _subscriptions;
        private UI.ContainerManager _medkits;
        /// <summary>
        /// Restore properties of the selected medkit, or null when none is selected;
        /// GetMedkitRestorePercent turns null into a restore of 0.
        /// </summary>
        private readonly Yarx.Subjects.UnityBehavior<ItemBattlePropertiesFirstAidKit> _medKit = new Yarx.Subjects.UnityBehavior<ItemBattlePropertiesFirstAidKit>(null);
        /// <summary>
        /// Current health fraction (0..1), pushed by SetBarWidth and combined with the medkit
        /// fraction to place MedkitLine.
        /// </summary>
        private readonly Yarx.Subjects.UnityBehavior<float> _userHealthPercent = new Yarx.Subjects.UnityBehavior<float>(1f);
        /// <summary>
        /// Health fraction used by OnEventItemClick to ignore medkit clicks at full health.
        /// </summary>
        private float _currentNormalizedHealth = 1f;
        private Storage _storage;

        private void Awake()
        {
            MedkitLine.gameObject.SetActive(false);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged),
                CommandsStreams.Main.Subscribe<HealthData>("Connector.setHealth", OnSetHealth),
                CommandsStreams.Main.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad),
                CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged),
                CommandsStreams.Main.Subscribe<FightConsumableData>("Connector.fightConsumableData", OnEventFightConsumableData),
                CommandsStreams.Main.Subscribe<SelectActiveConsumableData>("Connector.selectActiveConsumable", OnSelectActiveConsumableData),
                CommandsStreams.Main.Subscribe<int>("MedkitItemView.EventClick", OnEventItemClick),
                Observable.CombineLatest<float>((uhp, mhp) => Mathf.Clamp01(uhp + mhp), _userHealthPercent, _medKit.Select(GetMedkitRestorePercent)).Subscribe(UpdateMedkitLine)
            };
            // Passes a callback that receives the storage and auth server; its user-info
            // subscription joins _subscriptions so that OnDestroy disposes it too.
            CommandsStreams.Main.OnNext<System.Action<Storage, ServerSide.AuthServer>>("AuthServerBehaviour.getStorageAndServer", delegate ( Storage storage, ServerSide.AuthServer server )
            {
                var subscription = server.UserInfo.Subscribe(this.OnUserInfo);
                _subscriptions.Add(subscription);
            } );
            _medkits = GetComponent<UI.ContainerManager>();
            _storage = Storage.GetStorage();
            // Stretches the bar image to the hp area's width, then resets the display to full
            // health.
            StartCoroutine(Utils.CreateEnumerator(() =>
            {
                var hpAreaRect = _hpArea.transform as RectTransform;
                _barImge.sizeDelta = Utils.ChangeX(_barImge.sizeDelta, hpAreaRect.rect.width);
                SetBarWidth(1f);
            }));
        }

        /// <summary>
        /// Keeps only the medkit view whose item id matches the selected one active.
        /// </summary>
        private void OnSelectActiveConsumableData(SelectActiveConsumableData data)
        {
            foreach (var medkitGO in _medkits.Objects)
            {
                medkitGO.SetActive(medkitGO.GetComponent<MedkitItemView>().Item.Id == data.ItemId);
            }
        }

        void OnEventItemClick(int itemId)
        {
            // A medkit cannot be used at full health, so the click sends nothing.
            if (Mathf.Approximately(_currentNormalizedHealth, 1f))
            {
                return;
            }

            var medkitObject = _medkits.Objects.Find(go => go.GetComponent<MedkitItemView>().Item.Id == itemId);
            var medkitView = medkitObject.GetComponent<MedkitItemView>();
            var item = medkitView.Item;
            var consumableType = item.TypeAsBattle().GetConsumableType();
            var message = UseConsumableData.Create(item.Id, consumableType);

            CommandsStreams.Main.OnNext("Connector.sendMessage", USE_CONSUMABLE_MESSAGE, message);
        }

        void OnEventFightConsumableData(FightConsumableData data)
        {
            // Only the first-aid-kit slot matters here; an empty or missing slot leaves the
            // current medkit views unchanged.
            var slots = data.Slots.Find(Item => Item.Type == ConsumableType.FirstAidKit);

            if (slots == null || slots.Consumables.Count <= 0)
            {
                return;
            }

            // Each pair's key is looked up as a storage item id, and the item and the pair's value
            // are handed to the view's Init.
            _medkits.FillWithItems<KeyValuePair<int, int>>(slots.Consumables, (pair, go) =>
            {
                var item = _storage.Items[pair.Key];
                go.GetComponent<MedkitItemView>().Init(item, pair.Value);
            });

            // The first key becomes the selected kit: its view alone stays visible, and its
            // properties drive the medkit line.
            var selectedItemKey = Utils.FirstOrDefaultKey(slots.Consumables);

            foreach (var medkitGO in _medkits.Objects)
            {
                medkitGO.SetActive(medkitGO.GetComponent<MedkitItemView>().Item.Id == selectedItemKey);
            }

            UpdateSelectedMedkit(selectedItemKey);
        }

        void OnConsumableChanged(ConsumableData consumable)
        {
            if (consumable.Type != ConsumableType.FirstAidKit)
            {
                return;
            }

            // A consumable update selects a kit only when none is selected yet, so an existing
            // choice is kept.
            if (_medKit.CurrentValue == null)
            {
                UpdateSelectedMedkit(consumable.ItemId);
            }

            // The line is hidden once the kit count reaches 0.
            MedkitLine.gameObject.SetActive(consumable.Count != 0);
        }

        /// <summary>
        /// An id missing from storage leaves the current selection unchanged.
        /// </summary>
        void UpdateSelectedMedkit(int medkitItemId)
        {
            if (Storage.GetStorage().Items.TryGetValue(medkitItemId, out var medkit))
            {
                _medKit.OnNext(medkit.TypeAsBattle().PropertiesAsFirstAidKit());
            }
        }


        void OnUserInfo(ServerSide.UserInfo userInfo)
        {
            _playerMaxHealth = userInfo.CalculateMaxHealth();
        }

        void OnEnable()
        {
            UpdateView();
        }

        void OnDestroy()
        {
            _poolHealthPortionLost.Clear();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Used only for the local player's unit; Percent sets the bar and Health is shown as the
        /// absolute HP value.
        /// </summary>
        void OnSetHealth(HealthData data)
        {
            var unit = Unit.GetPlayerUnit();

            if (unit == null || unit.Id != data.PlayerId) return;

            _currentNormalizedHealth = data.Percent;
            SetBarWidth(data.Percent);
            HealthText.text = data.Health + " / " + _playerMaxHealth;
        }

        /// <summary>
        /// Here data.Health is a fraction, so it is multiplied by MaxHealth for the label; for
        /// example 0.45 of 1000 shows "450 / 1000".
        /// </summary>
        void OnHpChanged(HpData data)
        {
            var unit = Unit.GetPlayerUnit();

            if (unit == null || unit.Id != data.TargetId) return;

            _playerMaxHealth = data.MaxHealth;
            _currentNormalizedHealth = data.Health;
            var currentHealth = data.Health * _playerMaxHealth;

            SetBarWidth(data.Health);
            HealthText.text = (int)currentHealth + " / " + _playerMaxHealth;

            // A zero-damage update only refreshes the bar and the label.
            if (data.Damage == 0) return;

            var hpAreaRect = ((RectTransform)_hpArea.transform).rect;
            var healthPortion = GetHealthPortionLostFromPool();
            // For example, an area width of 400, damage of 150 and a max of 1000 give a strip of
            // 60 units; Abs keeps the width positive when damage is negative.
            var width = Mathf.Abs(hpAreaRect.width * data.Damage / _playerMaxHealth);
            healthPortion.SetWidth(width);
            // The strip starts at the hp area width minus the mask width, so an area of 400 with a
            // mask of 240 puts it at x = 160.
            var pos = new Vector3(hpAreaRect.width - _barMask.rect.width, 0);
            healthPortion.gameObject.GetComponent<RectTransform>().anchoredPosition = pos;
        }

        void OnContentLoad(AcceptData data)
        {
            UpdateView();
        }

        /// <summary>
        /// Resets the bar to full; until max health is known the label reads "0 / 0".
        /// </summary>
        void UpdateView()
        {
            SetBarWidth(1f);
            HealthText.text = _playerMaxHealth + " / " + _playerMaxHealth;
        }

        private void SetBarWidth(float percent)
        {
            // The mask's left anchor moves right as health drops: at 0.25 health, anchorMin.x
            // becomes 0.75.
            _barMask.anchorMin = Utils.ChangeX(_barMask.anchorMin, 1f - percent);
            _userHealthPercent.OnNext(percent);
        }

        /// <summary>
        /// Turns a medkit's restore amount, adjusted by the user's modifiers, into a fraction of
        /// max health; for example, 250 modified HP against a max of 1000 gives 0.25.
        /// </summary>
        private float GetMedkitRestorePercent(ItemBattlePropertiesFirstAidKit medKit)
        {
            var restoreHp = medKit?.RestoreHealth ?? 0f;
            var modifiedHp = ServerSide.UserInfo.GetUserInfo().CalculateModifiedRestoreHealth(restoreHp);
            var percent = modifiedHp / _playerMaxHealth;
            return percent;
        }

        /// <summary>
        /// Moves the line horizontally to the given fraction of the background width and keeps its
        /// current y.
        /// </summary>
        void UpdateMedkitLine(float currentHealthPercent)
        {
            var y = MedkitLine.anchoredPosition.y;
            var x = currentHealthPercent * BackgroundRect.rect.width;
            MedkitLine.anchoredPosition = new Vector2(x, y);
        }
    }
}
