/*
 * Builds psi power consumables and looks them up by the number of psi points each spell needs.
 */
using System.Collections.Generic;
using System.Linq;
using Network.Client.Consumable;
using ServerData;
using UnityEngine;

namespace Network.Client.PsiPower
{
	public static class PsiPowerHelper
	{
		public static List<BaseConsumable> CreateAllPsiPowerConsumables(Storage storage)
		{
			int count = storage.PsiSettings.Spells.Count;

			List<BaseConsumable> sortedPsiPowers = new List<BaseConsumable>(count);
			// Filling with nulls creates every slot before the indexed assignment. A spell needing
			// n points goes to index n-1, so each Count must lie between 1 and the number of
			// spells, and of two spells with the same Count only the last remains.
			sortedPsiPowers.AddRange(Enumerable.Repeat<BaseConsumable>(null, count));
			
			foreach (var spell in storage.PsiSettings.Spells)
			{
				Item spellItemId = spell.ItemId;
				sortedPsiPowers[spell.Count - 1] = BaseConsumable.Create(spellItemId, 999999);
			}

			return sortedPsiPowers;
		}

		public static Item GetItem(Storage storage, int psiPoints)
		{
			return storage.PsiSettings.Spells.Find(spellItem => spellItem.Count == psiPoints).ItemId;
		}

		public static BaseConsumable GetPsiPower(List<BaseConsumable> sortedPsiPowers, int psiPoints)
		{
			// Returns null for psi points outside the list; for example, 0 gives index -1.
			return sortedPsiPowers.ElementAtOrDefault(psiPoints - 1);
		}
	}
}
