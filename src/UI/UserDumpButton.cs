/*
 * List button for a user dump. Initialize stores the name, shows it as the label, and keeps a
 * callback that OnClick invokes with this button so the listener can read DumpName.
 */
using System;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
  public class UserDumpButton : MonoBehaviour
  {
    [SerializeField] private Text _buttonName;

    public string DumpName { get; set; }

    private Action<UserDumpButton> _callback;

    public void Initialize(string dumpName, Action<UserDumpButton> callback)
    {
      _callback = callback;
      DumpName = dumpName;
      _buttonName.text = DumpName;
    }

    public void OnClick()
    {
      _callback.SafeInvoke(this);
    }
  }
}
