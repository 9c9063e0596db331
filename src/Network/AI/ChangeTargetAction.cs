/*
 * Switches the bot to a random opponent other than its current one. The action is available only
 * when the bot already has an opponent and at least two candidates exist.
 */
using System;
using Network.Client;
using Assets.Scripts.Common;

namespace Network.AI
{
    [Serializable]
    public class ChangeTargetAction : ActionBase
    {
        public override bool IsAvailable(Bot bot)
        {
            var opponents = bot.GetOpponents();
            return base.IsAvailable(bot) && bot.HasOpponent && opponents.Count >= 2 ;
        }

        public override float BeginInvoke(Bot bot)
        {
            var opponents = bot.GetOpponents();
            var currentOpponent = bot.GetOpponent();
            var currentOpponentIndex = opponents.IndexOf(currentOpponent);
            // If the current opponent is not among the candidates, the target is left unchanged.
            if (currentOpponentIndex == -1)
            {
                return 0f;
            }

            var lastIndex = opponents.Count - 1;
            // Swap-remove: the last candidate overwrites the current opponent's slot and the last
            // slot is dropped, so the current opponent is excluded in constant time. Example: [A,
            // B, C] with B current becomes [A, C].
            opponents[currentOpponentIndex] = opponents[lastIndex];
            opponents.RemoveAt(lastIndex);

            bot.SetOpponent(opponents.GetRandom());

            return 0f;
        }
    }
}
