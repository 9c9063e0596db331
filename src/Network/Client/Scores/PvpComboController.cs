/*
 * Keeps one PvpComboState per player id, created on first use, and turns hit data into combo
 * updates. Every hit refreshes the hitter's hit timer. A hit that leaves the target at zero health
 * or below also adds the target bot's combo score. Bot lookup goes from player id to storage bot
 * id to storage bot entry. UpdateLogic decays every state, and GetComboModifier returns the damage
 * multiplier.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network.AI;

namespace Network.Client.Scores
{
    public class PvpComboController : IUpdatable
    {
        private readonly Dictionary<int, ServerData.Bot> _allBots;
        /// <summary>
        /// Filled by a constructor. Players missing from it map to -1 in GetStorageBotId.
        /// </summary>
        protected readonly Dictionary<string, int> StorageBotIds = new Dictionary<string, int>();

        /// <summary>
        /// Maps each bot player in the game to its description id.
        /// </summary>
        public PvpComboController(Game game) : this()
        {
            _allBots = ServerData.Storage.GetStorage().Bots;
            foreach (var player in game.Players)
            {
                if (player is Bot bot)
                {
                    StorageBotIds[bot.Id] = bot.Description.Id;
                }
            }
        }

        private readonly Dictionary<string, PvpComboState> _playersCombo = new Dictionary<string, PvpComboState>();
        /// <summary>
        /// This list mirrors the dictionary's values so UpdateLogic can walk them.
        /// </summary>
        private readonly List<PvpComboState> _allCombos = new List<PvpComboState>();

        protected PvpComboController()
        {
            _allBots = ServerData.Storage.GetStorage().Bots;
        }

        public void OnHit(HpData hpData)
        {
            UpdateComboOnHit(hpData.OwnerId);
            if (hpData.Health <= 0)
            {
                UpdateComboOnKill(hpData.OwnerId, hpData.TargetId);
            }
        }

        private int GetStorageBotId(string playerId)
        {
            return StorageBotIds.GetValueAlways(playerId, -1);
        }

        private void UpdateComboOnKill(string killerId, string targetId)
        {
            // A non-bot target or an unknown id gives no entry and a combo score of 0. OnKill
            // still runs with that 0.
            var targetBot = _allBots.GetValueAlways(GetStorageBotId(targetId));
            var comboScore = targetBot?.ComboScore ?? 0;
            var comboState = GetComboState(killerId);
            comboState.OnKill(comboScore);
        }

        private void UpdateComboOnHit(string ownerId)
        {
            var comboState = GetComboState(ownerId);
            comboState.OnHit();
        }

        public PvpComboState GetComboState(string playerId)
        {
            if (_playersCombo.ContainsKey(playerId))
            {
                return _playersCombo[playerId];
            }

            var comboState = new PvpComboState();
            _allCombos.Add(comboState);
            _playersCombo[playerId] = comboState;
            return comboState;
        }

        public float GetComboModifier(string playerId)
        {
            // Unknown players get the default modifier without a state being created for them.
            return _playersCombo.ContainsKey(playerId) && _playersCombo[playerId].IsActive.CurrentValue ? PvpComboState.ACTIVE_COMBO_MODIFIER : PvpComboState.DEFAULT_COMBO_MODIFIER;
        }

        public void UpdateLogic()
        {
            foreach (var combo in _allCombos)
            {
                combo.UpdateLogic();
            }
        }
    }
}
