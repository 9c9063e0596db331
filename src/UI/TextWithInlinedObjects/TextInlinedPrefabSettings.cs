/*
 * Holds settings for an inline [prefab] tag, splitting its params group into string arguments for
 * the prefab's IInlinedTextObject.
 */
using System;
using System.Text.RegularExpressions;

namespace UI.TextWithInlinedObjects
{
    public class TextInlinedPrefabSettings : TextInlinedObjectSettings
    {
        static readonly Regex _parseArgs = new Regex(@"([\w\\\/_-]+)+", RegexOptions.Singleline);

        public object[] Args { get; set; }

        public override void ParseParameters(GroupCollection groups)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                string parameter = groups[i].Value;

                string tag = " params=";

                if (parameter.StartsWith(tag))
                {
                    // " params=fire,ice" leaves "fire,ice", and each run of word characters,
                    // slashes, underscores or hyphens becomes one argument, giving "fire" and
                    // "ice". Args stays unset when no group carries params.
                    string values = parameter.Remove(0, tag.Length);

                    MatchCollection params_ =  _parseArgs.Matches(values);
                    Args = new object[params_.Count];

                    for (int j = 0; j < params_.Count; j++)
                    {
                        Args[j] = params_[j].ToString();
                    }

                    break;
                }
            }
        }
    }
}
