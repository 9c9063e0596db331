/*
 * Holds an ordered array of digit sprites in an asset created from the editor menu and read
 * through DigitSprites.
 */
using UnityEngine;

namespace UI.Screens.FightPrepare.Pvp
{
    [CreateAssetMenu(fileName = "TimerDigits", menuName = "ScriptableObject/TimerDigits", order = 20)]
    public class TimerDigits : ScriptableObject
    {
        [SerializeField]
        private Sprite[] _digitSprites;

        public Sprite[] DigitSprites { get { return _digitSprites; } }
    }
}
