/*
 * Short ids that tag each network message. Both sides must use the same numbers, so a changed
 * value breaks the exchange with any peer built with the old one.
 */
namespace Network
{
    /// <summary>
    /// Message type ids shared by the game server and the client.
    /// </summary>
    public static class MsgType
    {
        /// <summary>
        /// Ids must stay unique and within the short range. Most lie between 1001 and 1107 with
        /// gaps; UnitState sits apart at 2002.
        /// </summary>
        public const short Connect = 1001;
        public const short Accept = 1002;
        public const short Ready = 1003;
        public const short Exit = 1005;
        public const short Hp = 1012;
        public const short WeaponChange = 1016;
        public const short GameOver = 1017;
        public const short Reload = 1018;
        public const short SetConsumable = 1022;
        public const short TargetRay = 1028;
        public const short ClickReload = 1030;
        public const short Fire = 1039;
        public const short Hide = 1040;
        public const short Move = 1041;
        public const short Health = 1046;
        public const short ConfirmState = 1049;
        public const short Respawn = 1050;
        public const short HudState = 1058;
        public const short GameEvent = 1059;
        public const short GrenadeAiming = 1065;
        public const short AssetBundles = 1071;
        public const short AssetBundlesLoaded = 1072;
        public const short ChatMessage = 1077;
        public const short ChatSticker = 1078;
        public const short Error = 1080;
        public const short CancelGrenadeAiming = 1081;
        public const short Cheat = 1086;
        public const short GrenadeTarget = 1087;
        public const short UseConsumable = 1088;
        public const short PsiBallTarget = 1091;
        public const short SelectActiveConsumable = 1096;
        public const short LockTarget = 1098;
        public const short UnlockTarget = 1099;
        /// <summary>
        /// Same value as MessageType.Surrender.
        /// </summary>
        public const short Surrendering = 1103;
        public const short StopMove = 1104;
        public const short EnableExhausted = 1106;
        public const short DisableExhausted = 1107;
        public const short UnitState = 2002;
    }
}
