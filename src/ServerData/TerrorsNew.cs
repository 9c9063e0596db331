/*
 * Reads one terror configuration entry from a parsed dictionary. Each scalar falls back to 0,
 * false or an empty string when its key is missing. Text fields turn the two-character sequence
 * backslash-n into a real newline. Type, fraction and mission restriction are stored as raw ids
 * and resolved through Storage each time their property is read. The fights list is built from the
 * "fights" entries in order.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerData
{
	public class TerrorsNew : ContentEntity
	{
		public Storage Storage;

		public readonly int Id;

		public readonly string Title;

		private readonly int _Type;//ContentID field
		
		private readonly int _Fraction;//ContentID field
		
		public readonly string Picture;

		public readonly int LevelMin;

		public readonly int LevelMax;

		public List<Fight> Fights;

		public readonly int MinCnt;

		public readonly int MaxCnt;

		public readonly int LifeCnt;

		private readonly int _MissionRestriction;//ContentID field
		
		public readonly string LoadingPicture;

		public readonly string LoadingDescription;

		public readonly bool LongCoopSearch;

		public readonly bool ProductionReady;
		
		public TerrorsNew(Storage storage, Dictionary<string, object> data)
		{
			Storage = storage;
			var l = new JsonUtils.GetValues(null, data);
			l.Get(out Id, "id", 0);
			// Example: the stored text "A\nB", written with a literal backslash, becomes two
			// lines, "A" and "B".
			Title = l.GetString("title", string.Empty).Replace(@"\n", "\n");
			l.Get(out _Type, "type", 0);
			l.Get(out _Fraction, "fraction", 0);
			Picture = l.GetString("picture", string.Empty).Replace(@"\n", "\n");
			l.Get(out LevelMin, "levelMin", 0);
			l.Get(out LevelMax, "levelMax", 0);

			Fights = InitArrayFights(storage, data.GetList<object>("fights"));
			l.Get(out MinCnt, "minCnt", 0);
			l.Get(out MaxCnt, "maxCnt", 0);
			l.Get(out LifeCnt, "lifeCnt", 0);
			l.Get(out _MissionRestriction, "missionRestriction", 0);

			LoadingPicture = l.GetString("loadingPicture", string.Empty).Replace(@"\n", "\n");
			LoadingDescription = l.GetString("loadingDescription", string.Empty).Replace(@"\n", "\n");
			l.Get(out LongCoopSearch, "longCoopSearch", false);
			l.Get(out ProductionReady, "productionReady", false);
		}

		/// <summary>
		/// Looks the type up in Storage.TerrorTypes on every read, using the raw id that was
		/// parsed.
		/// </summary>
		public TerrorType Type
		{
			get { return this.GetFrom(Storage.TerrorTypes, _Type); }
		}
		
		public Fractions Fraction
		{
			get { return this.GetFrom(Storage.Fractions, _Fraction); }
		}
		public Mission MissionRestriction
		{
			get { return this.GetFrom(Storage.Missions, _MissionRestriction); }
		}
		/// <summary>
		/// Keeps the input order, and any entry that is not a dictionary is passed to Fight as
		/// null.
		/// </summary>
		private List<Fight> InitArrayFights(Storage storage, List<object> data)
		{
			var result = new List<Fight>();
			foreach (var e in data)
			{
				result.Add(new Fight(storage, e as Dictionary<string, object>));
			}
			return result;
		}
	}
}
