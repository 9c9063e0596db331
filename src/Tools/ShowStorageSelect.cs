/*
 * Field-only attribute naming which storage collection a property drawer should offer for the
 * field; Collection holds the value passed to the constructor.
 */
using System;
using UnityEngine;

namespace Tools
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ShowStorageSelect : PropertyAttribute
	{
		public enum CollectionE
		{
			Missions,
			Technology,
			Task,
			DestructibleDamageTable,
			IncomingDialog,
			Terrors,
            Weapons,
            Bots,
            Armors,
			ArmorAbilities,
			Consumables,
			Companions,
			Fractions,
			Grenades,
			Offers,
			Grades
		}

		public CollectionE Collection;

		public ShowStorageSelect(CollectionE collection)
		{
			Collection = collection;
		}
	}
}
