using UnityEngine;

namespace GamePlay.BattleHUD
{
    [CreateAssetMenu]
    public class ChatStickers : ScriptableObject
    {
        /// <summary>
        /// Values are explicit since sticker types are sent in chat packets.
        /// </summary>
        public enum TypeE : int
        {
            Rofl = 1,
            Neutral = 2,
            Angry = 3,
            Frown = 4,
            Devil = 5
        };

        [System.Serializable]
        public class StickerIcon
        {
            public TypeE Type;
            public Sprite Image;
            public AudioClip[] AudioClips;
            /// <summary>
            /// Phrase code of a text sticker; empty for a picture sticker.
            /// </summary>
            public string PhraseId;
        }

        public StickerIcon[] Icons;
    }
}
