/*
 * Shows one bonus row, a description and its amount as a plain integer, both set together by
 * Initialize.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Duel
{
    public class DuelPlayerBonusLine : MonoBehaviour
    {
        [SerializeField] private Text _description;
        [SerializeField] private Text _bonusCount;
        
        public void Initialize(string description, int bonusCount)
        {
            _bonusCount.text = bonusCount.ToString();
            _description.text = description;
        }
    }
}
