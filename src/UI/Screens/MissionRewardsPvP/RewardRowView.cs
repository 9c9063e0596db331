/*
 * Fills one reward row with a value, an optional percent sign and a localized title, and sets
 * animator flags for the row's style. The static counter is shared by every row and is never
 * reset, so rows alternate their Even flag across all instances in call order, with the first call
 * marked odd.
 */
using Assets.Scripts.ServerData;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.MissionRewardsPvP
{
    public class RewardRowView : MonoBehaviour
    {
        [SerializeField]
        Text _title;

        [SerializeField]
        Text _valueLabel;

        Animator _animator;

        /// <summary>
        /// The Animator is cached here, so Init needs the object to have been enabled first.
        /// </summary>
        void OnEnable()
        {
            _animator = GetComponent<Animator>();
        }

        static int index = 1;

        public void Init(MissionRewardsPvpScreen.RatingRowConfig ratingRowConfig, int value, object formatArg = null)
        {
            _valueLabel.text = string.Format("{0}{1}", value, ratingRowConfig.ShowPercentSymbol ? "%" : string.Empty);
            _animator.SetBool("Even", index % 2 == 0);
            _animator.SetBool("Negative", value < 0);
            _animator.SetBool("Icon", ratingRowConfig.ShowShield);
            var title = GeneratorUtils.GetPhrase(Storage.GetStorage(), ratingRowConfig.PhraseCode);
            // The phrase is used as a format string only when an argument is given, for example a
            // title containing {0}.
            if (formatArg != null)
            {   
                title = string.Format(title, formatArg);
            }

            _title.text = title;
            ++index;
        }
    }
}
