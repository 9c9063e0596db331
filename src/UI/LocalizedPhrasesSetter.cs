/*
 * Fills UI Text fields with localized phrases from the built-in "phrases" template for the current
 * language each time the component is enabled.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Extentions;
using Random = System.Random;

namespace UI
{
	public class LocalizedPhrasesSetter : MonoBehaviour
	{
		[SerializeField]
		private List<PhraseView> _phrasesViews;

		[Serializable]
		public class PhraseView
		{
			public string PhraseKey;

			public Text TextField;
		}

		public static string GetPhraseFromBuiltinStorage(string phraseId)
		{
			var phrases = BuiltinStorage.LoadTemplate("phrases", Utils.GetLanguageCode());
			return GetPhraseFromBuiltinStorage(phrases, phraseId);
		}

		/// <summary>
		/// Each phrase is a JSON object whose "title" is used, with literal backslash-n pairs
		/// turned into newlines; a missing phrase or title gives an empty string.
		/// </summary>
		private static string GetPhraseFromBuiltinStorage(Dictionary<string, object> phrases, string phraseId)
		{
			var rawPhrase = phrases.GetValueAlways(phraseId);
			if (rawPhrase == null)
			{
				return string.Empty;
			}

			var phraseProperties = rawPhrase.JsonGetDict();

			var phrase = phraseProperties.GetValueAlways("title", string.Empty).ToString().Replace("\\n", "\n");
			
			return phrase;
		}

		/// <summary>
		/// Loads the template once per enable and uses it for every view.
		/// </summary>
		private void OnEnable()
		{
			var phrases = BuiltinStorage.LoadTemplate("phrases", Utils.GetLanguageCode());
			foreach (var phraseView in _phrasesViews)
			{
				phraseView.TextField.text = GetPhraseFromBuiltinStorage(phrases, phraseView.PhraseKey);
			}
		}
	}
}
