/*
 * Maps Unity system languages to the short codes the game's localisation uses and checks them
 * against built-in templates. Unlisted languages resolve through GetDefaultLanguage, which reads
 * the defaultLanguage entry of the English userSettings template. IsLanguageSupported compares a
 * language's code with each entry of the English languages template.
 */
using System.Collections.Generic;
using System.Linq;

namespace UI.Screens.FightLoadingPvp
{
    using Assets.Scripts.Common;
    using JetBrains.Annotations;
    using UnityEngine;
    using SystemLanguage = UnityEngine.SystemLanguage;

    public static class LanguageUtils
    {
        public const string SELECTED_LANGUAGE_PREFS_KEY = "SelectedLanguage";

        /// <summary>
        /// Locale whose templates are loaded for both lookups; its code is also the fallback when
        /// the userSettings template is missing.
        /// </summary>
        public const SystemLanguage PRELOADED_LANGUAGE = SystemLanguage.English;

        /// <summary>
        /// Codes are compared as plain strings against template data, so the exact strings here,
        /// such as iw, in and jp, must match those entries.
        /// </summary>
        public static string ToTwoLowerLetterIso(this SystemLanguage language)
        {
            switch (language)
            {
                case SystemLanguage.Afrikaans:
                    return "af";
                case SystemLanguage.Arabic:
                    return "ar";
                case SystemLanguage.Basque:
                    return "eu";
                case SystemLanguage.Bulgarian:
                    return "bg";
                case SystemLanguage.Catalan:
                    return "ca";
                case SystemLanguage.Belarusian:
                // All three map to the same code and so share one localisation.
                case SystemLanguage.Ukrainian:
                case SystemLanguage.Russian:
                    return "ru";
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                    return "zh";
                case SystemLanguage.Czech:
                    return "cs";
                case SystemLanguage.Danish:
                    return "da";
                case SystemLanguage.Dutch:
                    return "nl";
                case SystemLanguage.English:
                    return "en";
                case SystemLanguage.Estonian:
                    return "et";
                case SystemLanguage.Faroese:
                    return "fo";
                case SystemLanguage.Finnish:
                    return "fi";
                case SystemLanguage.French:
                    return "fr";
                case SystemLanguage.German:
                    return "de";
                case SystemLanguage.Greek:
                    return "el";
                case SystemLanguage.Hebrew:
                    return "iw";
                case SystemLanguage.Hungarian:
                    return "hu";
                case SystemLanguage.Icelandic:
                    return "is";
                case SystemLanguage.Indonesian:
                    return "in";
                case SystemLanguage.Italian:
                    return "it";
                case SystemLanguage.Japanese:
                    return "jp";
                case SystemLanguage.Korean:
                    return "ko";
                case SystemLanguage.Latvian:
                    return "lv";
                case SystemLanguage.Lithuanian:
                    return "lt";
                case SystemLanguage.Norwegian:
                    return "no";
                case SystemLanguage.Polish:
                    return "pl";
                case SystemLanguage.Portuguese:
                    return "pt";
                case SystemLanguage.Romanian:
                    return "ro";
                case SystemLanguage.SerboCroatian:
                    return "sh";
                case SystemLanguage.Slovak:
                    return "sk";
                case SystemLanguage.Slovenian:
                    return "sl";
                case SystemLanguage.Spanish:
                    return "es";
                case SystemLanguage.Swedish:
                    return "sv";
                case SystemLanguage.Thai:
                    return "th";
                case SystemLanguage.Turkish:
                    return "tr";
                case SystemLanguage.Vietnamese:
                    return "vi";
                // Any language not listed, including Unknown, falls back to the configured
                // default, which loads a template on every call.
                default:
                    return GetDefaultLanguage();
            }
        }

        [UsedImplicitly]
        public static string GetDefaultLanguage()
        {
            // ToTwoLowerLetterIso(English) hits the English case, so this never recurses back into
            // GetDefaultLanguage.
            var defaultUserSettings = BuiltinStorage.LoadTemplate("userSettings", PRELOADED_LANGUAGE.ToTwoLowerLetterIso());
            if (defaultUserSettings == null) return PRELOADED_LANGUAGE.ToTwoLowerLetterIso();
            // The English fallback applies only when the template itself is missing; a present
            // template returns its defaultLanguage entry as it stands.
            var defaultLanguage = defaultUserSettings.GetValueAlways("defaultLanguage", string.Empty) as string;
            return defaultLanguage;
        }
        
        [UsedImplicitly]
        public static bool IsLanguageSupported(SystemLanguage language)
        {
	        // Converting first means an unlisted language is checked under the default language's
	        // code, so it can count as supported.
	        var _language = language.ToTwoLowerLetterIso();
	        var supportedLanguages = BuiltinStorage.LoadTemplate("languages", PRELOADED_LANGUAGE.ToTwoLowerLetterIso());
	        // Without the template, no language counts as supported.
	        if (supportedLanguages == null) return false;
	        // Each template value is cast to a dictionary, so a value of another type makes the
	        // enumeration throw.
	        var languages = supportedLanguages.Values.Cast<Dictionary<string, object>>();
	        foreach (var langDict in languages)
	        {
		        // The match is exact and case-sensitive on the language field.
		        var supportedLanguage = langDict.GetValueAlways("language", string.Empty) as string;
		        if (supportedLanguage == _language)
			        return true;
	        }
	        return false;
        }

    }
}
