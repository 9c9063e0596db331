/*
 * Keeps a list of instances of one prefab, drawn from an InstancePool and parented under a
 * container object. FillWithItems creates one item per data element and hands both to a setup
 * callback. Clear and Remove either destroy items or only deactivate them, depending on
 * DestroyOnRemove.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GamePlay;
using UnityEngine;

namespace UI
{
	public class ContainerManager : MonoBehaviour
	{
		[SerializeField]
		private string _name;

		[SerializeField]
		private GameObject _container;

		[SerializeField]
		private GameObject _itemPrefab;

		public GameObject Container
		{
			get { return _container; }
		}

		public bool DestroyOnRemove { private get; set; }

		private InstancePool _pool = new InstancePool();

		
		public readonly List<GameObject> Objects = new List<GameObject>();
		
		public GameObject AddPrefabItem()
		{
			var item = _pool.Get(_itemPrefab);
			// Passing false keeps the prefab's local position, rotation and scale under the new
			// parent.
			item.transform.SetParent(Container.transform, false);
			Objects.Add(item);
			return item;
		}
		
		public void Clear()
		{
			for (var i = 0; i < Objects.Count; i++)
			{
				if (DestroyOnRemove)
				{
					UnityEngine.Object.Destroy(Objects[i]);
				}
				else
				{
					Objects[i].SetActive(false);
				}
			}

			Objects.Clear();
		}
		
		public void Remove(GameObject go)
		{
			// Objects that are not in the list are ignored.
			if (Objects.Remove(go))
			{
				if (DestroyOnRemove)
				{
					UnityEngine.Object.Destroy(go);
				}
				else
				{
					go.SetActive(false);
				}
			}
		}

		public void FillWithItems<T, TT>(IEnumerable items, Action<KeyValuePair<T, TT> , GameObject> action)
		{
			// Each element is cast to KeyValuePair<T, TT>; an element of another type throws
			// InvalidCastException.
			foreach (KeyValuePair<T, TT> item in items)
			{
				action(item, AddPrefabItem());
			}
		}

		public void FillWithItems<T>(IEnumerable<T> items, Action<T, GameObject> action)
		{
			foreach (var item in items)
			{
				action(item, AddPrefabItem());
			}
		}

		public void FillWithItems<T1, T2>(IEnumerable<T1> items, Action<T1, T2> action)
		{
			foreach (var item in items)
			{
				var prefab = AddPrefabItem();
				// GetComponent returns null when the prefab lacks a T2, and the callback then
				// receives null.
				var component = prefab.GetComponent<T2>();
				action(item, component);
			}
		}
	}
}
