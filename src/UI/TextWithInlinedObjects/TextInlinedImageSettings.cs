/*
 * Holds settings for an inline [img] tag, adding an offset and a scale read from the tag's
 * optional groups. Initialize resets them to a zero offset and scale 1, and ParseParameters then
 * overwrites any value that parses.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace UI.TextWithInlinedObjects
{
    public class TextInlinedImageSettings : TextInlinedObjectSettings
    {
        /// <summary>
        /// Matches signed decimal numbers such as "-1.5" or "2".
        /// </summary>
        static readonly Regex _parseNumber = new Regex(@"(\-*\d+\.*\d*)", RegexOptions.Singleline);

        public Vector2 Offset { get; set; }

        public float Scale { get; set; }

        public override void Initialize(int quadIndexInText, string path)
        {
            base.Initialize(quadIndexInText, path);

            Offset = Vector2.zero;
            Scale = 1f;
        }


        public override void ParseParameters(GroupCollection groups)
        {
            // Group 0 is the whole tag and does not start with a space, so only the optional
            // groups, captured with their leading space, can match.
            for (int i = 0; i < groups.Count; i++)
            {
                string parameter = groups[i].Value;

                if (parameter.StartsWith(" offset"))
                {
                    string tag = parameter;

                    MatchCollection values =  _parseNumber.Matches(tag);

                    // " offset=-1.5,2" yields "-1.5" and "2"; any other count keeps the zero
                    // offset.
                    if (values.Count == 2)
                    {
                        // Invariant culture makes "." the decimal separator whatever the device
                        // locale.
                        float x = float.Parse(values[0].Value, CultureInfo.InvariantCulture);
                        float y = float.Parse(values[1].Value, CultureInfo.InvariantCulture);

                        Offset = new Vector2(x, y);
                    }
                }
                else if (parameter.StartsWith(" scale"))
                {
                    string tag = parameter;

                    MatchCollection values = _parseNumber.Matches(tag);

                    if (values.Count == 1)
                    {
                        Scale = float.Parse(values[0].Value, CultureInfo.InvariantCulture);
                    }
                }
            }
        }
    }
}
