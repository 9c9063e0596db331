/*
 * Serializable bindings that pair an inspector-assigned UI component with a write-only Value.
 * Setting Value runs the subclass's Convert on that component. Subclasses map int and string to
 * Text, Sprite to Image, Texture to RawImage, bool to active state and float to image fill.
 */
using System;
using UnityEngine.UI;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    [Serializable]
    public abstract class PageViewElement<T, U> where U : class
    {
        [SerializeField] private U _element;
        private readonly Action<T, U> _converter;

        public T Value
        {
            set
            {
                // A missing inspector reference logs an error naming the component type and drops
                // the value instead of throwing.
                if (_element == null)
                {
                    Debug.LogErrorFormat("Element {0} reference is missing", typeof(U).Name);
                    return;
                }

                Convert(value, _element);
            }
        }

        protected abstract void Convert(T value, U element);
    }

    [Serializable]
    public sealed class IntToTextElement : PageViewElement<int, Text>
    {
        protected override void Convert(int value, Text element)
        {
            element.text = value.ToString();
        }
    }

    [Serializable]
    public sealed class SpriteToImage : PageViewElement<Sprite, Image>
    {
        protected override void Convert(Sprite value, Image element)
        {
            element.sprite = value;
        }
    }

    [Serializable]
    public sealed class TextureToRawImage : PageViewElement<Texture, RawImage>
    {
        protected override void Convert(Texture value, RawImage element)
        {
            element.texture = value;
        }
    }

    [Serializable]
    public class BoolToVisibility : PageViewElement<bool, GameObject>
    {
        protected override void Convert(bool value, GameObject element)
        {
            element.SetActive(value);
        }
    }

    [Serializable]
    public class FloatToImageProgress : PageViewElement<float, Image>
    {
        protected override void Convert(float value, Image element)
        {
            // Fill is clamped, so 1.4 shows a full bar and -0.2 an empty one.
            element.fillAmount = Mathf.Clamp01(value);
        }
    }

    [Serializable]
    public class StringToText : PageViewElement<string, Text>
    {
        protected override void Convert(string value, Text element)
        {
            element.text = value;
        }
    }
}
