/*
 * Helpers for generated data classes: GetPhrase looks up a phrase title in Storage by its code,
 * and the IsAllLinksValid overloads ask objects that implement IIsAllLinksValid to check their own
 * links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerData;

namespace Assets.Scripts.ServerData
{
	internal static class GeneratorUtils
	{
		public static String GetPhrase(this Storage storage, String code)
		{
			var phrase = storage.Phrases.Values.FirstOrDefault(x => x.Code == code);
			// If no phrase has this code, the code comes back wrapped in doubled single quotes, so
			// "ok" gives ''ok''. A found title has its literal backslash-n pairs turned into
			// newlines.
			return phrase != null ? phrase.Title.Replace("\\n", "\n") : "''" + code + "''";
		}
		internal static void CantCreateJBuilderElement(object obj, String name, String type, Dictionary<string, object> c)
		{
		}
		internal static bool IsAllLinksValid(object obj)
		{
			var selfLinkValid = obj as IIsAllLinksValid;
			if (selfLinkValid != null)
			{
				if (!selfLinkValid.IsAllLinksValid())
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Objects that don't implement IIsAllLinksValid count as valid, and the loop stops at the
		/// first failing element, so an empty list returns true.
		/// </summary>
		internal static bool IsAllLinksValid(List<object> list)
		{
			foreach (var value in list)
			{
				var selfLinkValid = value as IIsAllLinksValid;
				if (selfLinkValid != null)
				{
					if (!selfLinkValid.IsAllLinksValid())
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
