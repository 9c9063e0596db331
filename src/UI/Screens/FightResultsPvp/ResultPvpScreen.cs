/*
 * Shows the fight result banner for PvP and terror assault results. Init reads the game-over
 * status from the context, which starts as defeat, and sets the animator's victory flag. It then
 * shows the localized phrase, makes the canvas fully visible and starts a coroutine that waits,
 * stops the animator and fades the canvas out before closing the screen. Init also sends the
 * victory or defeat music action.
 */
using System.Collections;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightResultsPvp
{
    [UiScreen(Type = ScreenType.ResultPvp)]
    [UiScreen(Type = ScreenType.TerrorAssaultResult)]
    public class ResultPvpScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private Text _resultText;

        private Animator _animator;

        [SerializeField]
        private float _showingTime = 2;
        [SerializeField]
        private float _hiddingTime = 0.25f;

        public const string FIGHT_VICTORY_PHRASE = "FightVictoryLbl";
        public const string FIGHT_DEFEATE_PHRASE = "FightDefeatLbl";

        public bool IsVictory
        {
            get { return GetAnimator().GetBool("isVictory"); }
            set { GetAnimator().SetBool("isVictory",value);}
        }

        public void InitWithContext(object context)
        {
            var status = Network.GameOverData.Status.Defeat;
            // Defeat is the starting value handed by reference to GetFromContext.
            Utils.GetFromContext(context, ref status);

            var isVictory = status == Network.GameOverData.Status.Victory;
            IsVictory = isVictory;

            var storage = ServerData.Storage.GetStorage();

            var winPhrase = isVictory ?  FIGHT_VICTORY_PHRASE : FIGHT_DEFEATE_PHRASE;
            _resultText.text = GeneratorUtils.GetPhrase(storage, winPhrase);
            GetComponent<Animator>().enabled = true;
            _canvasGroup.alpha = 1;
            StartCoroutine(Hide());

            //music reaction
            var action = IsVictory
                ? BaseScene.SoundManager.ActionE.PvPHeroStop
                : BaseScene.SoundManager.ActionE.PvPHeroOut;
            CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", action);
        }

        IEnumerator Hide()
        {
            // Realtime waits keep working when Time.timeScale is zero. With the defaults of 2 and
            // 0.25, the banner stays fully shown for 1.75 s, then fades over 0.25 s.
            yield return new WaitForSecondsRealtime(_showingTime - _hiddingTime);
            GetComponent<Animator>().enabled = false;
            float currentTime = 0;
            while (currentTime < _hiddingTime)
            {
                // Alpha falls linearly with unscaled time; for example, 0.125 s into a 0.25 s fade
                // gives 0.5. The loop usually ends just short of zero, so alpha is set to 0
                // afterwards. If _hiddingTime is zero or less, the loop is skipped.
                _canvasGroup.alpha = Mathf.Lerp(1, 0, currentTime / _hiddingTime);
                currentTime += Time.unscaledDeltaTime;
                yield return null;
            }
            _canvasGroup.alpha = 0;
            UIManager.CloseScreen(ScreenType.ResultPvp);
        }

        Animator GetAnimator()
        {
            // The animator is fetched on first use and cached, so IsVictory works even before
            // anything else has looked it up.
            return _animator ?? (_animator = GetComponent<Animator>());
        }
    }
}
