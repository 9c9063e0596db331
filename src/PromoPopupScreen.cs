/*
 * Drives a promo-code popup whose code is split across several input fields. Each keystroke is
 * filtered to Latin letters and digits and uppercased, and focus moves to the next field once a
 * field's last slot is filled. The apply and paste buttons are greyed in or out through animator
 * flags whenever the text or the clipboard state changes. Paste strips '-' from the clipboard and
 * spreads a twelve-character code over the fields four at a time. Apply sends the joined code as a
 * server command: success opens the rewards screen, and an error shows a localized message and
 * sets the wrong state until the next accepted keystroke.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerSide.Time;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;

[UiScreen(Type = ScreenType.PromoPopup)]
public class PromoPopupScreen : MonoBehaviour
{
    /// <summary>
    /// Code length without separators. Together with ONE_INPUT_LENGTH it implies 12 / 4 = 3 fields
    /// of four characters each.
    /// </summary>
    private const int PROMO_LENGTH = 12;
    private const int ONE_INPUT_LENGTH = 4;
    private const char PROMO_PARTS_SEPARATOR = '-';
    /// <summary>
    /// Seconds of GameTime.DeltaTime during which ActivateNextInput keeps refocusing the next
    /// field.
    /// </summary>
    private const float NEXT_INPUT_ACTIVATION_TIMEOUT = 2f;
    private const string WRONG_STATE_ANIMATOR_BOOL = "isWrong";
    private const string TWO_BUTTON_STATE_ANIMATOR_BOOL = "isTwo";
    private const string IS_BUTTON_NOT_AVAILABLE_ANIMATOR_BOOL = "isOff";

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Animator _animatorApplyButton;

    [SerializeField]
    private Animator _animatorPasteButton;

    [SerializeField]
    private Text _errorText;

    [SerializeField]
    private InputField[] _promoParts;

    /// <summary>
    /// Set when the server rejects a code. It blocks Apply and is cleared by the next accepted
    /// character in OnValidateInput.
    /// </summary>
    private bool _isWrong;

    private void Start()
    {
        for (int i = 0; i < _promoParts.Length; i++)
        {
            // A copy of the loop variable, so each lambda captures its own field index instead of
            // the shared i, which ends at _promoParts.Length.
            int index = i;
            _promoParts[i].shouldHideMobileInput = true;
            _promoParts[i].onValidateInput += (text, charIndex, addedChar) => OnValidateInput(index, text, charIndex, addedChar);

            _promoParts[i].onValueChanged.AddListener(OnValueChanged);
        }
    }

    private void OnEnable()
    {
        _animator.SetBool(WRONG_STATE_ANIMATOR_BOOL, _isWrong);
        // Reuses the focus handler on every show to refresh the two-button layout and both button
        // states from the current clipboard and text.
        OnApplicationFocus(false);
    }

    private void LateUpdate()
    {
        foreach (var text in _promoParts)
        {
            if (text.isFocused)
            {
                // Hides the placeholder hint on every frame in which a field has focus.
                text.placeholder.enabled = false;
            }
        }
    }

    private void OnDestroy()
    {
        for (int i = 0; i < _promoParts.Length; i++)
        {
            if (_promoParts[i] != null)
            {
                // The null check skips fields that were already destroyed; live ones lose both the
                // validation delegate and all value-changed listeners.
                _promoParts[i].onValidateInput = null;
                _promoParts[i].onValueChanged.RemoveAllListeners();
            }
        }
    }

    private void OnValueChanged(string result)
    {
        UpdateButtons();
    }

    /// <summary>
    /// Returning '\0' makes InputField drop the typed character; any other return value is what
    /// gets inserted.
    /// </summary>
    private char OnValidateInput(int inputIndex, string text, int charIndex, char addedChar)
    {
        bool isValidChar = addedChar.IsLatin() || addedChar.IsNumber();
        if (!isValidChar)
        {
            return '\0';
        }

        if (_isWrong)
        {
            _isWrong = false;
            _animator.SetBool(WRONG_STATE_ANIMATOR_BOOL, false);
        }

        // charIndex is the insert position, so 3 means this keystroke fills the fourth and last
        // slot of the field. Any earlier focus-hop coroutine is stopped before a new one starts.
        if (charIndex == ONE_INPUT_LENGTH - 1)
        {
            StopAllCoroutines();
            StartCoroutine(ActivateNextInput(inputIndex));
        }

        return addedChar.IsLatin() ? char.ToUpper(addedChar) : addedChar;
    }

    private IEnumerator ActivateNextInput(int currentIndex)
    {
        // Yields one frame, so the field is deactivated only after this validation call has
        // returned.
        yield return null;
        _promoParts[currentIndex].DeactivateInputField();

        int nextIndex = currentIndex + 1;
        if (nextIndex < _promoParts.Length)
        {
            float currentTime = 0;

            // On each frame in which the next field lacks focus, it is activated and selected
            // again, for about 2 seconds of game time. After the last field, nothing is activated.
            while (currentTime < NEXT_INPUT_ACTIVATION_TIMEOUT)
            {
                currentTime += GameTime.DeltaTime;
                if (!_promoParts[nextIndex].isFocused)
                {
                    _promoParts[nextIndex].ActivateInputField();
                    _promoParts[nextIndex].Select();
                }
                yield return null;
            }
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        // The two-button layout is shown only while the clipboard holds text shaped like a promo
        // code.
        _animator.SetBool(TWO_BUTTON_STATE_ANIMATOR_BOOL, IsTwoButtonAvailable());
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        // The animator flag is inverted: isOff set to true marks the button as unavailable.
        _animatorApplyButton.SetBool(IS_BUTTON_NOT_AVAILABLE_ANIMATOR_BOOL, !IsApplyAvailable());
        _animatorPasteButton.SetBool(IS_BUTTON_NOT_AVAILABLE_ANIMATOR_BOOL, !IsPasteAvailable());
    }

    public void OnPasteButtonClicked()
    {
        string promoCode = GetPromoCodeFromClipBoardCleared();
        // Pastes only when exactly 12 characters remain after removing '-'. For example,
        // "AB12-CD34-EF56" becomes "AB12CD34EF56", and field i gets characters i*4 to i*4+3,
        // giving "AB12", "CD34" and "EF56". This relies on there being 12 / 4 fields.
        if (promoCode.Length == PROMO_LENGTH)
        {
            for (int i = 0; i < _promoParts.Length; i++)
            {
                InputField text = _promoParts[i];
                text.text = promoCode.Substring(i * ONE_INPUT_LENGTH, ONE_INPUT_LENGTH);
            }
        }
    }

    public void CloseScreen()
    {
       CommandsStreams.Main.OnNext("UIManager.back");
    }

    public void OnApplyButtonClicked()
    {
        TrySendPromoCode();
    }

    private string GetInputedPromoCode()
    {
        string inputedPromoCode = string.Empty;

        foreach (var input in _promoParts)
        {
            // The fields are joined in array order with no separator, so full fields give a
            // 12-character string.
            inputedPromoCode += input.text;
        }

        return inputedPromoCode;
    }

    private bool IsApplyAvailable()
    {
        // Apply needs all 12 characters typed and no pending server rejection.
        return GetInputedPromoCode().Length == PROMO_LENGTH && !_isWrong;
    }

    private bool IsPasteAvailable()
    {
        // Paste is offered only when the clipboard is well formed and differs from the typed code.
        // The clipboard is uppercased before comparing, because typed Latin letters are stored
        // uppercased.
        return IsPromoCodeInClipBoard()
            && GetInputedPromoCode() != GetPromoCodeFromClipBoardCleared().ToUpper();
    }

    private bool IsTwoButtonAvailable()
    {
        return IsPromoCodeInClipBoard();
    }

    private string GetPromoCodeFromClipBoardCleared()
    {
        var text = UniClipboard.board.GetText();
        // Removes every '-' wherever it appears, without checking where it was.
        return new string(text.Where(c => (c != PROMO_PARTS_SEPARATOR)).ToArray());
    }

    private bool IsPromoCodeInClipBoard()
    {
        var text = UniClipboard.board.GetText();
        // Accepts either 12 plain Latin letters or digits, or the grouped form checked below.
        if (text.Length == PROMO_LENGTH)
        {
            return text.All(c => (c.IsNumber() || c.IsLatin()));
        }

        // With 12 and 4, this gives 3 groups and 2 separators, so the grouped form is 14
        // characters long.
        int separatorsLength = (PROMO_LENGTH / ONE_INPUT_LENGTH) - 1;
        int lenghtWithSeparators = PROMO_LENGTH + separatorsLength;

        bool isLenghtEqual = text.Length == lenghtWithSeparators;
        if (isLenghtEqual)
        {
            for (int i = 1; i <= lenghtWithSeparators; i++)
            {
                char c = text[i - 1];
                // The 1-based position i is a multiple of 5 only at 5 and 10, which is where '-'
                // must sit. In "AB12-CD34-EF56" those are the dashes, and every other character
                // must be a Latin letter or digit.
                if (i % (ONE_INPUT_LENGTH + 1) == 0)
                {
                    if (c != PROMO_PARTS_SEPARATOR) return false;
                }
                else
                {
                    if (!c.IsNumber() && !c.IsLatin()) return false;
                }
            }
            return true;
        }

        return false;
    }

    private void TrySendPromoCode()
    {
        if (IsApplyAvailable())
        {
            var command = new UsePromoCode(GetInputedPromoCode())
            {
                OnSuccess = data =>
                {
                    // The popup closes first, then the rewards screen opens with a context holding
                    // the bonus log and the title phrase key.
                    CloseScreen();

                    var bonusLogInfo = BonusLogInfo.TryGetBonusLogInfo("bonusLog", data);
                    var rewardTitle = "PromoCode_RewardTitle";
                    UIManager.OpenScreen(ScreenType.PromoRewards, Utils.WrapToContext(new object[] { bonusLogInfo, rewardTitle }));
                },
                OnError = data =>
                {
                    // Shows the message, enters the wrong state and refreshes the buttons, so
                    // Apply stays greyed out until the user types again.
                    _errorText.text = GetErrorPromoCode(data);
                    _isWrong = true;
                    _animator.SetBool(WRONG_STATE_ANIMATOR_BOOL, true);
                    UpdateButtons();
                }
            };

            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }
    }

    private static string GetErrorPromoCode(string data)
    {
        var storage = Storage.GetStorage();
        // Expired codes and both used-code errors get their own phrases. Any other string,
        // including null, falls through to the generic reject phrase.
        if (data == "ERROR_PROMOCODE_EXPIRE")
        {
            return storage.GetPhrase("Promo_code_spoiled");
        }
        if (data == "ERROR_PROMOCODE_USED" || data == "ERROR_PROMOCODE_YOU_USED")
        {
            return storage.GetPhrase("Promo_code_used");
        }

        return storage.GetPhrase("Promo_code_reject");
    }
}
