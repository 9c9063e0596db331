/*
 * Declares opponent selection for a Bot, letting a caller check, get, set or list Client.Player
 * opponents.
 */
using System;
using System.Collections.Generic;

namespace Network.AI
{
    public interface IBehaviour
    {
        bool HasOpponent(Bot bot);

        /// <summary>
        /// isValid defaults to null, so callers may omit the Predicate; GetOpponents takes the same
        /// optional parameter.
        /// </summary>
        Client.Player GetOpponent(Bot bot, Predicate<Client.Player> isValid = null);

        void SetOpponent(Bot bot, Client.Player opponent);

        List<Client.Player> GetOpponents(Bot bot, Predicate<Client.Player> isValid = null);

        /// <summary>
        /// Unlike the other members, ResetOpponent takes no Bot argument.
        /// </summary>
        void ResetOpponent();
    }
}
