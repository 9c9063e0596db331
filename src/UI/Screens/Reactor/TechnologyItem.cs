/*
 * Shows a technology's title in a text field, set on each Initialize call.
 */
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

namespace UI.Screens.Reactor
{
  public class TechnologyItem : MonoBehaviour
  {
    [SerializeField]
    Text _technologyName;

    public void Initialize(Technology technology)
    {
      _technologyName.text = technology.Title;
    }
  }
}
