/*
 * Decides whether a player can be targeted: it must exist, be alive and be in another group. A bot
 * must also not be waiting in its planner, not be immortal and not have interaction disabled.
 * Non-bot players skip those bot checks.
 */
using System;
using System.Collections.Generic;
using Network.Client;
using UnityEngine;

namespace Network.AI {
    public static class AiBehaviour {
        public static bool IsOpponentValid(this IBehaviour behaviour, Bot bot, Player opponent) {
            if (opponent == null) {
                return false;
            }

            var opponentBot = opponent as Bot;
            
            var isOpponent = opponent.Group != bot.Group;
            var isSpawning = opponentBot == null || !opponentBot.Planner.Waiting;
            var isImmortalWhileSpawning = opponentBot != null && opponentBot.CurrentUnit != null && opponentBot.CurrentUnit.IsImmortal;
            var isInteractionEnabled = opponentBot == null || !opponentBot.Description.StorageBot.DisableInteraction;
            
            return opponent.Alive && isOpponent && isSpawning && !isImmortalWhileSpawning && isInteractionEnabled;
        }
    }
}
