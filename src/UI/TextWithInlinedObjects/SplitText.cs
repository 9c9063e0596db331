/*
 * Shows a string as a sequence of pooled Text and Image children, splitting it at each
 * [image=path] tag. Show releases both pools, then walks the regex matches. For each tag it takes
 * one text for the segment before the tag and one image whose sprite comes from AtlasManager.Load
 * for the path, and it finishes with one text for the remainder. SetSiblingIndexes then puts the
 * children in that order. Awake must have built the pools before Show runs.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Tools;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TextWithInlinedObjects
{
    public class SplitText : MonoBehaviour
    {
        [SerializeField]
        private Text _textTemplate;

        private MonoBehaviourPool<Text> _textComponents;
        private MonoBehaviourPool<Image> _images;

        /// <summary>
        /// Group 1 is the sprite path, made of word characters, slashes, backslashes, underscores
        /// and hyphens.
        /// </summary>
        private static readonly Regex PrefabPattern = new Regex(@"\[image=([\w\\\/_-]+)\]", RegexOptions.Singleline);

        public void Show(string sourceText)
        {
            _textComponents.ReleaseAll();
            _images.ReleaseAll();

            MatchCollection prefabsPaths = PrefabPattern.Matches(sourceText);

            List<GameObject> objects = new List<GameObject>();

            int index = 0;

            foreach (Match match in prefabsPaths)
            {
                // Takes the text between the previous tag's end and this tag. For "a[image=x]b"
                // the first pass takes "a" and index then moves to 10. A tag at the very start
                // yields an empty text component.
                string text = sourceText.Substring(index, match.Index - index);
                Text textComponent = _textComponents.Take();
                textComponent.text = text;
                objects.Add(textComponent.gameObject);
                string path = match.Groups[1].Value;
                Image img = _images.Take();
                img.sprite = AtlasManager.Load(path);
                objects.Add(img.gameObject);
                index = match.Index + match.Length;
            }

            // The remainder is always emitted, even when it is empty, so the output holds one more
            // text than there are tags.
            string textEnd = sourceText.Substring(index);
            Text textComponentEnd = _textComponents.Take();
            textComponentEnd.text = textEnd;
            objects.Add(textComponentEnd.gameObject);

            SetSiblingIndexes(objects);
        }

        private void SetSiblingIndexes(List<GameObject> gameObjects)
        {
            for (int i = 0; i < gameObjects.Count; i++)
            {
                RectTransform objTransform = gameObjects[i].GetComponent<RectTransform>();
                // Sibling order follows the list, so text and images end up in the order they
                // appear in the string.
                objTransform.SetSiblingIndex(i);
            }
        }

        private void Awake()
        {
            _textComponents = new MonoBehaviourPool<Text>(_textTemplate, transform, 4);

            // Template for the image pool, kept inactive and set to preserve the sprite's aspect
            // ratio.
            GameObject imageObject = new GameObject("Image");
            Image image = imageObject.AddComponent<Image>();
            image.preserveAspect = true;
            imageObject.SetActive(false);
            _images = new MonoBehaviourPool<Image>(image, transform, 4);
        }
    }
}
