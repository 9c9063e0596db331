/*
 * Popup screen driven by a PopupArgs taken from its open context. InitWithContext resolves the
 * title and body phrases, formats both with the same arguments, and shows each button only when
 * its callback is set. It also subscribes to a command through which other code can ask for the
 * args currently shown, and that subscription is released in OnDisable. Each button click
 * publishes the back command first and then invokes its callback.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using UI.Screens.Common;
using UI.TextWithInlinedObjects;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Tasks
{
  [UiScreen(Type = ScreenType.PopupScreen)]
  public class PopupScreen : MonoBehaviour, IInitWithContext
  {
    /// <summary>
    /// Whoever publishes under this name sends an Action&lt;PopupArgs&gt;, which is called back
    /// with this popup's current args.
    /// </summary>
    public const string EVENT_GET_POPUP_ARGS = "PopupScreen.eventGetPopupArgs"; 
    
    [SerializeField]
    private TextWithInlinedImages _text;

    [SerializeField]
    private Text _title;
    
    [SerializeField]
    private Button _buttonOk;
    
    [SerializeField]
    private Button _buttonCancel;

    private CompositeDisposable _subscriptions;

    private PopupArgs _popupArgs;
    
    public void InitWithContext(object context)
    {
      _popupArgs = Utils.GetFromContext<PopupArgs>(context);

      var storage = Storage.GetStorage();
      // The title and the text are formatted with the same TextArgs array, so placeholder indices
      // in both refer to the same values.
      var title = storage.GetPhrase(_popupArgs.TitleId).F(_popupArgs.TextArgs);
      var text = storage.GetPhrase(_popupArgs.TextId).F(_popupArgs.TextArgs);
      _text.text = text;
      _title.text = title;

      // A null callback hides its button, but the button label is still filled in.
      var isCancelCallbackExist = _popupArgs.CallbackCancel != null;
      _buttonCancel.gameObject.SetActive(isCancelCallbackExist);
      _buttonCancel.GetComponentInChildren<Text>().text = storage.GetPhrase(_popupArgs.ButtonNoPhrase);
      
      var isOkCallbackExist = _popupArgs.CallbackOk != null;
      _buttonOk.gameObject.SetActive(isOkCallbackExist);
      _buttonOk.GetComponentInChildren<Text>().text = storage.GetPhrase(_popupArgs.ButtonYesPhrase);

      _subscriptions = new CompositeDisposable
      {
        CommandsStreams.Main.Subscribe<Action<PopupArgs>>(EVENT_GET_POPUP_ARGS, OnGetArgs)
      };
    }
    
    private void OnDisable()
    {
      Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void OnGetArgs(Action<PopupArgs> action)
    {
      action(_popupArgs);
    }
    
    [UsedImplicitly]
    public void OnOkClick()
    {
      // The back command is published before the callback runs.
      CommandsStreams.Main.OnNext("UIManager.back");
      _popupArgs.CallbackOk.SafeInvoke();
    }
    
    [UsedImplicitly]
    public void OnCancelClick()
    {
      CommandsStreams.Main.OnNext("UIManager.back");
      _popupArgs.CallbackCancel.SafeInvoke();
    }
  }
}
