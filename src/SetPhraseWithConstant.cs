/*
 * Passes the serialized constants as the inherited phrase's format arguments, set in Awake so they
 * are in place before Start formats the text.
 */
using UnityEngine;

public class SetPhraseWithConstant : SetPhrase
{
    [SerializeField] private string[] _constants;

    void Awake()
    {
        _args = _constants;
    }
}
