/*
 * Update-required screen: while enabled it hides the top panel, and its store button opens the
 * store address for the running platform. The address is looked up on every click by reading the
 * built-in "platforms" template, mapping each platform key to its appStoreURL, and picking the
 * entry that matches Utils.GetPlatformName.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UI.Screens.Common;
using UnityEngine;

namespace UI
{
  [UI.Screens.UiScreen(Type = ScreenType.UpdateScreen)]
  public class UpdateScreen : MonoBehaviour
  {
    void OnEnable()
    {
      CommandsStreams.Main.OnNext("UIManager.eventShowTopPanel", false);
    }

    void OnDisable()
    {
      CommandsStreams.Main.OnNext("UIManager.eventShowTopPanel", true);
    }

    [UsedImplicitly]
    public void OpenStore()
    {
      var link = GetLink();
      Application.OpenURL(link);
    }

    [CanBeNull]
    private string GetLink()
    {
      var platformName = Utils.GetPlatformName();
      var platforms = LoadPlatforms();

      // Null when the running platform has no entry in the template.
      return platforms.ContainsKey(platformName) ? platforms[platformName] : null;
    }

    private Dictionary<string, string> LoadPlatforms()
    {
      var dict = new Dictionary<string, string>();
      var result = BuiltinStorage.LoadTemplate("platforms");

      foreach (var p in result)
      {
        var platformsDict = JsonUtils.JsonGetDict(p.Value);
        dict[p.Key] = JsonUtils.JsonGetString("appStoreURL", platformsDict);
      }

      return dict;
    }
  }
}
