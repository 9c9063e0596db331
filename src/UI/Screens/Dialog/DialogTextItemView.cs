/*
 * Displays one dialog phrase with its speaker's name and text, and drives its Animator through
 * four integer states: new or regular, each for ally or enemy.
 */
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Dialog
{
    public class DialogTextItemView : MonoBehaviour
    {
        [SerializeField]
        private Text _title;

        [SerializeField]
        private Text _text;

        private Animator _animator;
        private StateE _state;

        public StateE State {
            get { return _state;  }
            set
            {
                _state = value;
                // The setter pushes the value into the Animator's DialogState integer, so it needs
                // Awake to have cached the Animator first.
                _animator.SetInteger("DialogState", (int)_state);
            }
        }

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void Init(DialogPhrases phrase)
        {
            _title.text = phrase.Npc.GetName();
            // Phrase content stores line breaks as a backslash followed by n; these become real
            // newlines.
            _text.text = phrase.Content.Replace("\\n", "\n");
            // A red speaker counts as an enemy and any other color as an ally.
            State = phrase.Npc.Color == DialogNpcs.ColorE.red ? StateE.EnemyNew : StateE.AllyNew;
        }

        public void Deselect()
        {
            if (State == StateE.AllyNew)
            {
                State = StateE.AllyRegilar;
            }

            if (State == StateE.EnemyNew)
            {
                State = StateE.EnemyRegilar;
            }
        }

        /// <summary>
        /// The Animator reads these integer values, so changing them changes which animation state
        /// plays.
        /// </summary>
        public enum StateE
        {
            AllyNew = 0,
            AllyRegilar = 1,
            EnemyNew = 2,
            EnemyRegilar = 3
        }
    }
}
