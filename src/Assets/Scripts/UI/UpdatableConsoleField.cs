/*
 * Console row whose label and input text are read and written through the first Text and
 * InputField found among its children, and whose icon is set on the assigned Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
  public class UpdatableConsoleField : MonoBehaviour
  {
    public Image IconImage;
    public Button Button;

    public void SetLabel(string text)
    {
      var label = GetComponentInChildren<Text>();
      label.text = text;
    }

    public void SetValue(string value)
    {
      var input = GetComponentInChildren<InputField>();
      input.text = value;
    }

    public string GetValue()
    {
      var input = GetComponentInChildren<InputField>();
      return input.text;
    }

    public void SetSprite(Sprite newSprite)
    {
      IconImage.sprite = newSprite;
      // White clears any tint set before, so the sprite shows in its own colours.
      IconImage.color = Color.white;
    }
  }
}
