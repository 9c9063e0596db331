/*
 * Holds the base settings for objects placed inside text: resource path, visibility, the index of
 * the quad they occupy and its starting vertex. Subclasses read their own regex match groups.
 * MoneyIcon takes a money type code as a string, looks that type up in storage and shows its small
 * icon.
 */
using System.Linq;
using System.Text.RegularExpressions;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TextWithInlinedObjects
{
    public abstract class TextInlinedObjectSettings
    {
        public string Path { get; set; }
        public bool IsVisible { get; set; }
        public int QuadIndex { get; set; }
        public Vector2 QuadVertexStart { get; set; }

        /// <summary>
        /// The vertex start is reset to zero on every initialization.
        /// </summary>
        public virtual void Initialize(int quadIndexInText, string path)
        {
            Path = path;
            QuadIndex = quadIndexInText;
            QuadVertexStart = Vector2.zero;
        }

        public abstract void ParseParameters(GroupCollection groups);
    }

    public class MoneyIcon : MonoBehaviour, IInlinedTextObject
    {
        [SerializeField]
        private Image _moneyIcon;

        public void Initialize(params object[] args)
        {
            // The first argument must be a string holding an integer. int.Parse throws otherwise.
            var moneyTypeCode = int.Parse((string)args[0]);
            var storage = Storage.GetStorage();
            if (storage == null)
                return;
            // Without storage or a type with this code, the image keeps whatever sprite it already
            // had.
            var moneyType = storage.MoneyTypes.Values.FirstOrDefault(type => type.Code == moneyTypeCode);
            if (moneyType != null)
            {
                var iconSprite = moneyType.LoadSmallIconSprite();
                _moneyIcon.sprite = iconSprite;
            }
        }
    }
}
