/*
 * Loads the effect mask table: an id plus a list of entries, each tying a damage type id to a
 * surface type and a show mode, so effect code can look up which visual applies to a hit. Entries
 * come from the "fxMask" array, one per element in order, and the damage type is resolved through
 * Storage only when DamageType is read.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;
namespace ServerData
{
	public class FxSettings : ContentEntity
	{
        public Storage Storage;
		public readonly int Id;
		[ItemCanBeNull] public List<Entry> FxMask;  // inner type: Entry
		
		public FxSettings(Storage storage, Dictionary<string, object> data)
		{
            this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
			values.Get(out Id,"id", 0);
			FxMask = InitArrayFxMask(storage, JsonUtils.GetList<object>(data, "fxMask"));
		}

		[NotNull]
		[ItemNotNull]
		private List<Entry> InitArrayFxMask(Storage storage, [NotNull] List<object> data)
		{
			List<Entry> result = new List<Entry>();
			foreach (object dynamicItem in data)
			{
				// A non-dictionary element becomes null through the as cast and is still handed to
				// the Entry constructor.
				result.Add(new Entry(storage, dynamicItem as Dictionary<string, object>));
			}
			return result;
		}
		
		
		public class Entry : ContentEntity
        {
            public Storage Storage;
        	/// <summary>
        	/// Kept as an id; DamageType resolves it against Storage.DamageTypes on each access.
        	/// </summary>
        	private readonly int _DamageType;
			public readonly SurfaceTypesE SurfaceType;
			public readonly ShowE Show;
            public Entry(Storage storage, Dictionary<string, object> data)
			{
                this.Storage = storage;
				JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
				values.Get(out _DamageType,"damageType", 0);
				// When ParseEnum does not yield a value, the None default passed here is used.
				SurfaceType = JsonUtils.ParseEnum(data, "surfaceType", SurfaceTypesE.None);
				Show = JsonUtils.ParseEnum(data, "show", ShowE.None);
			}

			public DamageTypes DamageType
			{
				get { return GetFrom(Storage.DamageTypes, _DamageType, "DamageType"); }
			}

			public enum ShowE
			{
				None,
				weapon,
				surface,
			}

			public enum SurfaceTypesE
			{
				None,
				common,
				armor,
				crit,
			}
        }
        
	}
}
