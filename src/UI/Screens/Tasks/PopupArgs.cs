/*
 * Carries what the popup screen needs: title and body phrase ids, one shared array of format
 * arguments, optional Ok and Cancel callbacks, and the phrase ids for the button labels.
 */
using System;

namespace UI.Screens.Tasks
{
  public class PopupArgs
  {
    
    public string TextId { get; private set; }
    public object[] TextArgs { get; private set; }
    
    public Action CallbackOk { get; private set; }
    public Action CallbackCancel { get; private set; }

    public string TitleId { get; private set; }

    /// <summary>
    /// Unlike the properties, the button phrase ids are public fields with defaults that a caller
    /// may overwrite after construction.
    /// </summary>
    public string ButtonYesPhrase = "BtnTextYes";
    public string ButtonNoPhrase = "BtnTextNo";

    public PopupArgs(Action callbackOk, Action callbackCancel, string titleId, string textId, params object[] textArgs)
    {
      TitleId = titleId;
      TextId = textId;
      
      CallbackOk = callbackOk;
      CallbackCancel = callbackCancel;

      TextArgs = textArgs;
    }
    
  }
}
