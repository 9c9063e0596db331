/*
 * Data bag for a defeat screen: local game type and id, the killing bot's id and its image.
 */
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using UI;
using UnityEngine;

namespace UI.Screens.MissionRewards {
	public class SharedDefeatContext {
        public LocalGameType GameType { get; set; }
		public int KillerBotId;
        public int LocalGameId;
		public Texture BotImage;
    }
}
