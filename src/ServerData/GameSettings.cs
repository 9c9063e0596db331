/*
 * Holds global game settings read from one JSON record: a few numeric ranges for aspect ratio and
 * field-of-view multipliers, plus ids that point at missions, items and dialogs. The ids are
 * stored privately, and public properties resolve them through Storage with GetFrom on each read,
 * so lookups happen lazily against the current Storage contents. The regular slot ids come from an
 * array and are converted into Item lists on demand.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UnityEngine;
namespace ServerData
{
	public class GameSettings : ContentEntity
	{
        public Storage Storage;
		public readonly int Id;
		private readonly int _EquipMachinegunMission;
		private readonly int _MissileTutorialMission;
		private readonly int _MetricMission1Complete;
		private readonly int _MetricMission2Complete;
		public readonly float MinAspectRation;
		public readonly float MaxAspectRation;
		public readonly float MinFovMultiplierInBattle;
		public readonly float MaxFovMultiplierInBattle;
		public readonly float MinFovMultiplierAtBase;
		public readonly float MaxFovMultiplierAtBase;
		private readonly int _CompanionDefault;
		private readonly int _FuturisUnlockDialog;
		private readonly int _FuturisSpecialSlot;
		/// <summary>
		/// Initialised at declaration because the constructor only appends to it.
		/// </summary>
		private readonly List<int> _FuturisRegularSlots = new List<int>();
		
		public GameSettings(Storage storage, Dictionary<string, object> data)
		{
            this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, data);
			values.Get(out Id,"id", 0);
			// The mission, item and dialog ids are plain ints here and are resolved only in the
			// properties below.
			values.Get(out _EquipMachinegunMission,"equipMachinegunMission", 0);
			values.Get(out _MissileTutorialMission,"missileTutorialMission", 0);
			values.Get(out _MetricMission1Complete,"metricMission1Complete", 0);
			values.Get(out _MetricMission2Complete,"metricMission2Complete", 0);
			// Min and max pairs are read independently; nothing here checks that min does not
			// exceed max.
			values.Get(out MinAspectRation,"minAspectRation", 0f);
			values.Get(out MaxAspectRation,"maxAspectRation", 0f);
			values.Get(out MinFovMultiplierInBattle,"minFovMultiplierInBattle", 0f);
			values.Get(out MaxFovMultiplierInBattle,"maxFovMultiplierInBattle", 0f);
			values.Get(out MinFovMultiplierAtBase,"minFovMultiplierAtBase", 0f);
			values.Get(out MaxFovMultiplierAtBase,"maxFovMultiplierAtBase", 0f);
			values.Get(out _CompanionDefault,"companionDefault", 0);
			values.Get(out _FuturisUnlockDialog,"futurisUnlockDialog", 0);
			values.Get(out _FuturisSpecialSlot,"futurisSpecialSlot", 0);
			// Each array element goes through CastToInt so numeric JSON values of any boxed type
			// become ints, preserving array order.
			foreach (var value in JsonUtils.GetList<object>(data, "futurisRegularSlots")) { _FuturisRegularSlots.Add(JsonUtils.CastToInt(value)); }
		}

		/// <summary>
		/// Each mission property passes its own name to GetFrom alongside the id and the Missions
		/// table.
		/// </summary>
		public Mission EquipMachinegunMission
		{
			get { return GetFrom(Storage.Missions, _EquipMachinegunMission, "EquipMachinegunMission"); }
		}

		public Mission MissileTutorialMission
		{
			get { return GetFrom(Storage.Missions, _MissileTutorialMission, "MissileTutorialMission"); }
		}

		public Mission MetricMission1Complete
		{
			get { return GetFrom(Storage.Missions, _MetricMission1Complete, "MetricMission1Complete"); }
		}

		public Mission MetricMission2Complete
		{
			get { return GetFrom(Storage.Missions, _MetricMission2Complete, "MetricMission2Complete"); }
		}

		/// <summary>
		/// CompanionDefault, FuturisSpecialSlot and FuturisRegularSlots all resolve against
		/// Storage.Items.
		/// </summary>
		public Item CompanionDefault
		{
			get { return GetFrom(Storage.Items, _CompanionDefault, "CompanionDefault"); }
		}

		public Dialogs FuturisUnlockDialog
		{
			get { return GetFrom(Storage.Dialogs, _FuturisUnlockDialog, "FuturisUnlockDialog"); }
		}

		public Item FuturisSpecialSlot
		{
			get { return GetFrom(Storage.Items, _FuturisSpecialSlot, "FuturisSpecialSlot"); }
		}

		public List<Item> FuturisRegularSlots
		{
			// ConvertAll builds a new list on every access with one resolved Item per stored id,
			// in the same order, so callers can modify the returned list without touching the
			// stored ids.
			get { return _FuturisRegularSlots.ConvertAll(id => GetFrom(Storage.Items, id, "FuturisRegularSlots")); }
		}
		
	}
}
