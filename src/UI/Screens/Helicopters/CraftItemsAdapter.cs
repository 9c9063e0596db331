/*
 * Collects every stored recipe whose outcome item has a common skill with the given code, sorts
 * them by the Order of their shown grade, and serves them to a list through IAdapter's count,
 * lookup and index calls. GetNext steps from one recipe to the next by that same Order value.
 */
using System.Collections.Generic;
using System.Linq;
using UIExtension.Controllers;
using ServerData;
using Assets.Scripts.Common;
using ServerSide;

namespace UI.Screens.Helicopters
{
	public sealed class CraftItemsAdapter : IAdapter 
	{
		private readonly List<ItemRecipes> _items = new List<ItemRecipes>();
		
		public CraftItemsAdapter(string skillCode) 
		{
			var storage = Storage.GetStorage();
			var recipes = storage.ItemRecipes.Values;
			
			
			foreach (var recipe in recipes) 
			{
				var item = recipe.OutcomeItem;
				if (item.CommonSkills.Any(skill => skill.Key.Code == skillCode)) 
				{
					_items.Add(recipe);
				}
			}

			// LINQ's OrderBy is stable, so recipes with the same grade Order keep the order they
			// had in storage.
			_items = _items.OrderBy(recipe => recipe.GetShowedGrade().Order).ToList();
		}

		public int GetCount()
		{
			return _items.Count;
		}

		public object GetItem(int index)
		{
			return _items[index];
		}

		public int GetIndex(object item) 
		{
			// An object that isn't an ItemRecipes becomes null here and is normally not found,
			// giving -1.
			return _items.IndexOf(item as ItemRecipes);
		}
		
		public ItemRecipes GetNext(ItemRecipes current) 
		{
			return Utils.GetNextBy(_items, current, recipe => (float)recipe.GetShowedGrade().Order);
		}
	}
}
