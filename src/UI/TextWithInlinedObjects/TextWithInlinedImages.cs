/*
 * Extends Text so that [img=...] and [prefab=...] tags in its text are drawn as images or
 * instantiated prefabs laid out inline. Setting text, or enabling the component, replaces each tag
 * with a quad rich-text tag of the font size and records a settings entry holding the quad's
 * character index. OnPopulateMesh builds the mesh from that quad string, collapses each quad's
 * vertices, stores its corner position and raises a flag. LateUpdate then destroys the previous
 * child objects and creates new ones at the stored corners, sized by the measured quad height.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Tools;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TextWithInlinedObjects
{
    [ExecuteInEditMode]
    public class TextWithInlinedImages : Text
    {
        /// <summary>
        /// Filled with the font size, e.g. "&lt;quad size=14/&gt;", which is 15 characters long.
        /// </summary>
        private const string QUAD_TAG = "<quad size={0}/>";

        /// <summary>
        /// Group 1 is the path, group 2 an optional " scale=..." and group 3 an optional "
        /// offset=x,y"; TextInlinedImageSettings reads groups 2 and 3.
        /// </summary>
        static readonly Regex _imagePattern = new Regex(@"\[img=([\w\\\/_-]+)( scale=[\d\.]+)*( offset=-*[-\d\.]+,-*[\d\.]+)*\]", RegexOptions.Singleline);

        /// <summary>
        /// Group 1 is the prefab path and group 2 the optional " params=a,b" part read by
        /// TextInlinedPrefabSettings.
        /// </summary>
        static readonly Regex _prefabPattern = new Regex(@"\[prefab=([\w\\\/_-]+)( params=([\w\.\\,\/_-]+))?\]", RegexOptions.Singleline);

        /// <summary>
        /// One entry per tag, images first and then prefabs, each with QuadIndex kept as a
        /// character index into _textWithQuads.
        /// </summary>
        private readonly List<TextInlinedObjectSettings> _inlinedObjects = new List<TextInlinedObjectSettings>();
        /// <summary>
        /// Child objects created for the current mesh, destroyed before each rebuild.
        /// </summary>
        private readonly List<GameObject> _textObjects = new List<GameObject>();

        private string _originalText;
        private string _textWithQuads;
        /// <summary>
        /// Set by OnPopulateMesh and cleared by LateUpdate once the child objects are rebuilt.
        /// </summary>
        private bool _isNewMeshGenerated;
        private float _realQuadSize;

        public override string text
        {
            get { return base.text; }
            set
            {
                // Assigning the text already shown after a mesh was built skips reparsing and
                // leaves the pending flag as it is, so recorded positions are not discarded.
                bool duplicateCall = _isNewMeshGenerated && base.text == value;

                if (!duplicateCall)
                {
                    // New text invalidates the recorded positions, so LateUpdate must wait for the
                    // next OnPopulateMesh before rebuilding children.
                    _isNewMeshGenerated = false;
                }

                base.text = value;

                if (!duplicateCall)
                {
                    ProcessImageTagsAndGenerateTextWithQuads(value);
                }
            }
        }

        private void LateUpdate()
        {
            if (_isNewMeshGenerated)
            {
                _isNewMeshGenerated = false;
                DestroyImages();
                AddInlinedObjects();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Reparses on enable, since OnDisable clears the settings list.
            ProcessImageTagsAndGenerateTextWithQuads(text);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            DestroyImages();
            _inlinedObjects.Clear();
            _isNewMeshGenerated = true;
        }

        private void DestroyImages()
        {
            for (int i = 0; i < _textObjects.Count; i++)
            {
                if (_textObjects[i] != null)
                {
                    // Destroy is not allowed outside play mode, where this component also runs
                    // through ExecuteInEditMode, so the editor path uses DestroyImmediate;
                    // children already destroyed elsewhere are skipped.
                    if (Application.isPlaying)
                    {
                        Destroy(_textObjects[i]);
                    }
                    else
                    {
                        DestroyImmediate(_textObjects[i]);
                    }
                }
            }
            _textObjects.Clear();
        }

        private void AddInlinedObjects()
        {
            for (int i = 0; i < _inlinedObjects.Count; i++)
            {
                TextInlinedObjectSettings inlinedObject = _inlinedObjects[i];

                // Entries whose quad was not found in the last mesh are skipped.
                if (inlinedObject.IsVisible)
                {
                    if (inlinedObject is TextInlinedImageSettings)
                    {
                        InsertImage(inlinedObject as TextInlinedImageSettings);
                    }

                    if (inlinedObject is TextInlinedPrefabSettings)
                    {
                        AddPrefab(inlinedObject as TextInlinedPrefabSettings);
                    }
                }
            }
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            _isNewMeshGenerated = true;
            // The base class generates geometry from m_Text, so the quad string is swapped in only
            // for this call and the tagged text is restored afterwards. This keeps the text getter
            // and the duplicate check working on the tagged version.
            m_Text = _textWithQuads;
            base.OnPopulateMesh(toFill);
            m_Text = _originalText;
            RemoveQuadsFromMeshAndCollectImagePositions(toFill);
        }

        private void RemoveQuadsFromMeshAndCollectImagePositions(VertexHelper toFill)
        {
            // All objects share one size, measured from the first quad's height. With no objects
            // fontSize is used, and a failed measurement gives 0.
            _realQuadSize = _inlinedObjects.Count > 0 ? GetQuadSize(toFill, _inlinedObjects[0].QuadIndex * 4) : fontSize;

            UIVertex tempVertex = new UIVertex();

            for (int i = 0; i < _inlinedObjects.Count; i++)
            {
                // Counts four vertices per character index of the quad string, so a quad at index
                // 17 starts at vertex 68.
                int quadStartIndex = _inlinedObjects[i].QuadIndex * 4;

                // With too few vertices, as when the text is cut off, this entry is hidden and the
                // loop stops, leaving later entries as they were.
                if (toFill.currentVertCount < quadStartIndex + 4)
                {
                    _inlinedObjects[i].IsVisible = false;
                    return;
                }

                // The quad's fourth vertex is stored as the corner that
                // SetupInlinedObjectTransform offsets by half the object size.
                toFill.PopulateUIVertex(ref tempVertex, quadStartIndex + 3);

                _inlinedObjects[i].QuadVertexStart = tempVertex.position;

                _inlinedObjects[i].IsVisible = true;

                toFill.PopulateUIVertex(ref tempVertex, quadStartIndex);

                // Copying vertex 0 to all four vertices collapses the quad to a point, so the
                // placeholder draws nothing.
                for (int j = 0; j < 4; j++)
                {
                    toFill.SetUIVertex(tempVertex, quadStartIndex + j); //make invisible
                }
            }
        }

        private float GetQuadSize(VertexHelper toFill, int quadStartIndex)
        {
            UIVertex tempVertex = new UIVertex();
            UIVertex tempVertex2 = new UIVertex();

            if (quadStartIndex >= 0 && toFill.currentVertCount > quadStartIndex + 2)
            {
                toFill.PopulateUIVertex(ref tempVertex, quadStartIndex + 1);
                toFill.PopulateUIVertex(ref tempVertex2, quadStartIndex + 2);

                // The quad's height is the vertical distance between its second and third
                // vertices; y values of 20 and 4 give 16.
                return Mathf.Abs(tempVertex.position.y - tempVertex2.position.y);
            }
            else
            {
                Debug.LogWarningFormat("<b> Cant find Quad with start index = {0} </b>", quadStartIndex);
            }

            return 0;
        }

        private void AddPrefab(TextInlinedPrefabSettings settings)
        {
            // Loads the prefab from Resources by the tag path and instantiates it; it receives its
            // parsed arguments only if it has an IInlinedTextObject component.
            GameObject inlinedObject = Instantiate(Resources.Load<GameObject>(settings.Path));

            IInlinedTextObject inlinedTextObject = inlinedObject.GetComponent<IInlinedTextObject>();

            if (inlinedTextObject != null)
            {
                inlinedTextObject.Initialize(settings.Args);
            }

            RectTransform inlinedTransform = Assets.Scripts.Common.Utils.GetComponentAlways<RectTransform>(inlinedObject);

            // Prefabs use scale 1 and no offset.
            SetupInlinedObjectTransform(inlinedTransform, settings.QuadVertexStart, 1, Vector2.zero);

            _textObjects.Add(inlinedObject);
        }

        private void InsertImage(TextInlinedImageSettings settings)
        {
            GameObject imageObject = new GameObject();
            Image image = imageObject.AddComponent<Image>();

            image.preserveAspect = true;

            // Resources takes precedence; AtlasManager is tried only when no sprite is found
            // there.
            image.sprite = Resources.Load<Sprite>(settings.Path) ?? AtlasManager.Load(settings.Path);

            SetupInlinedObjectTransform(image.rectTransform, settings.QuadVertexStart, settings.Scale, settings.Offset);

            _textObjects.Add(image.gameObject);
        }

        private void SetupInlinedObjectTransform(RectTransform inlinedTransform, Vector2 quadVertexStart, float scale, Vector2 offset)
        {
            // Parents without keeping the world position, then resets local position and scale
            // before placing.
            inlinedTransform.SetParent(transform, false);
            inlinedTransform.localPosition = Vector2.zero;
            inlinedTransform.localScale = Vector2.one;

            Vector2 size = new Vector2(_realQuadSize, _realQuadSize) * scale;
            Vector2 pos = new Vector2(quadVertexStart.x, quadVertexStart.y);

            RectTransform parentRectTransform = (RectTransform)transform;

            // Copying the parent's anchors lets SetSizeWithCurrentAnchors produce exactly the quad
            // size times scale.
            inlinedTransform.anchorMin = parentRectTransform.anchorMin;
            inlinedTransform.anchorMax = parentRectTransform.anchorMax;

            inlinedTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            inlinedTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
            // The position is the corner plus half the size plus the offset. With a 16 quad, scale
            // 1.5 and a corner at (10, -30), the 24 by 24 object sits at (22, -18) before the
            // offset is added.
            inlinedTransform.localPosition = pos + size / 2 + offset;

            // Hidden, locked and not saved, so children created in edit mode do not end up in the
            // scene.
            inlinedTransform.gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.NotEditable | HideFlags.DontSave;
        }

        private void ProcessImageTagsAndGenerateTextWithQuads(string newText)
        {
            _originalText = newText;
            string quadTag = Assets.Scripts.Common.Utils.F(QUAD_TAG, fontSize);

            _inlinedObjects.Clear();

            _textWithQuads = newText;
            // Images are replaced first, and prefab replacement then runs on the string that
            // already holds image quads. UpdateAllIndexesAfterInsertNewTag shifts any image index
            // that lies after a replaced prefab tag.
            _textWithQuads = ProccessString<TextInlinedImageSettings>(_imagePattern, _textWithQuads, quadTag);
            _textWithQuads = ProccessString<TextInlinedPrefabSettings>(_prefabPattern, _textWithQuads, quadTag);
        }

        private string ProccessString<T>(Regex pattern, string newText, string quadTag) where T : TextInlinedObjectSettings, new()
        {
            MatchCollection matches = pattern.Matches(newText);

            int tagsCountBefore = 0;
            int quadTagsCountBefore = 0;

            for (int i = 0; i < matches.Count; i++)
            {
                Match match = matches[i];

                string path = match.Groups[1].Value;

                // Gives the index of this tag once the earlier tags of this pattern have become
                // quad tags. For "ab[img=x]cd[img=y]" at font size 14, the second tag starts at
                // 11, and the earlier tag removed 7 characters and added 15, giving 19.
                int quadIndex = match.Index - tagsCountBefore + quadTagsCountBefore;

                T settings = new T();
                settings.Initialize(quadIndex, path);
                settings.ParseParameters(match.Groups);

                _inlinedObjects.Add(settings);

                // Entries already past this point shift by the length change; the new entry sits
                // exactly at the index and stays put.
                UpdateAllIndexesAfterInsertNewTag(quadIndex, quadTag.Length, match.Length);

                quadTagsCountBefore += quadTag.Length;
                tagsCountBefore += match.Length;
            }

            // All matches are replaced at once, which is why the indexes above are computed from
            // the running length sums.
            return pattern.Replace(newText, quadTag);
        }

        private void UpdateAllIndexesAfterInsertNewTag(int index, int addedCount, int removedCount)
        {
            for (int i = 0; i < _inlinedObjects.Count; i++)
            {
                if (_inlinedObjects[i].QuadIndex > index)
                {
                    // For example, an image quad at 40 that follows a 20-character prefab tag
                    // replaced by a 15-character quad moves to 35.
                    _inlinedObjects[i].QuadIndex += addedCount - removedCount;
                }
            }
        }
    }
}
