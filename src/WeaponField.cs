/*
 * Weapon row exposing a Button and labelling the first child Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponField : MonoBehaviour
{
  public Button Button;

  public void SetLabel(string text)
  {
    var label = GetComponentInChildren<Text>();
    label.text = text;
  }
}
