/*
 * Presents the storage items for which TypeIsHelicopter returns true as an IAdapter list, sorted
 * once in the constructor. Later changes to storage are not reflected.
 */
namespace UI.Screens.Helicopters {
	using System.Collections.Generic;

	using ServerData;

	using UIExtension.Controllers;

	public class HelicoptersAdapter : IAdapter {
		public List<Item> Helicopters{ get; private set; }

		public HelicoptersAdapter(Storage storage){
			Helicopters = new List<Item>();
			foreach (var item in storage.Items){
				if (item.Value.TypeIsHelicopter()){
					Helicopters.Add(item.Value);
				}
			}
			// Uses Item's default comparison to order the list.
			Helicopters.Sort();
		}

		#region IAdapter implementation

		public int GetCount(){
			return Helicopters.Count;
		}

		public object GetItem(int index){
			return Helicopters[index];
		}

		public int GetIndex(object item){
			// Returns -1 when the object is not an Item in the list.
			return Helicopters.IndexOf(item as Item);
		}

		#endregion

	}
}
