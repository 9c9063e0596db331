/*
 * Fills the sibling Text component with a phrase looked up by the Phrase key once storage is
 * available, and formats it with arguments when any are set. Start asks for storage and server
 * through a command stream and writes the text in the callback. UpdatePhrase keeps new arguments
 * and reformats at once only if the phrase has already arrived; otherwise the callback applies the
 * stored arguments later.
 */
using System;
using ServerData;
using ServerSide;
using UI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class SetPhrase : MonoBehaviour
{
    public string Phrase;

    private string _phraseText;

    protected object[] _args;

    public void Start()
    {
        Text text;
        if (!TryGetText(out text))
        {
            return;
        }
        
        CommandsStreams.Main.OnNext("AuthServerBehaviour.getStorageAndServer",
            new Action<Storage, AuthServer>((storage, server) =>
            {
                _phraseText = Assets.Scripts.ServerData.GeneratorUtils.GetPhrase(storage, Phrase);
                text.text = _args != null ? string.Format(_phraseText, _args) : _phraseText;
            }));
    }

    public void UpdatePhrase(params object[] args)
    {
        if (args == null)
        {
            return;
        }
        
        Text text;
        if (!TryGetText(out text))
        {
            return;
        }

        _args = args;
        
        if (!string.IsNullOrEmpty(_phraseText))
        {
            text.text = string.Format(_phraseText, args);
        }
    }

    private bool TryGetText(out Text text)
    {
        text = GetComponent<Text>();
        if (!text)
        {
            Debug.LogError("Text component not found", this);
        }

        // The implicit UnityEngine.Object bool conversion is false for a missing or destroyed
        // component, so the method returns false in that case.
        return text;
    }
}
