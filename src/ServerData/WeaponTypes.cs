/*
 * Parses one weapon-type record from a JSON-derived dictionary: display strings, a weapon kind,
 * targeting and sensitivity settings, and a list of skill references. The money type and skills
 * are stored as codes. Their properties search Storage by Code each time they are read and yield
 * null when nothing matches.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Newtonsoft.Json;

namespace ServerData
{
	public class WeaponTypes : ContentEntity
	{
		public Storage Storage;
		public readonly Int32 Id;
		public readonly String Title;
		public readonly String Icon;
		public readonly String Hint;
		public readonly WeaponKinds Type;
		public readonly String Kind;
		/// <summary>
		/// Linear search of Storage.MoneyTypes comparing each entry's Code with the integer
		/// _MoneyType. The first match wins, and null comes back when there is none.
		/// </summary>
		public MoneyType MoneyType
		{
			get {
				foreach (var item in Storage.MoneyTypes) 
				{
					if (item.Value.Code == _MoneyType) 
					{
						return item.Value;
					}
				}
				return null;
			}
		}
		public List<SkillsSkill> Skills;
		private readonly Int32 _MoneyType;
		public readonly Single MinSensitivityDistance;
		public readonly Single MaxSensitivityDistance;
		public readonly Single SensitivityMultiplier;
		public readonly Boolean NeedTarget;
		public readonly Single MovementAccuracyModifier;
		public readonly Boolean KeepSameDistanceBetweenTargets;
		public readonly Boolean ChangeTargetBySwipe;
		public readonly Boolean SwitchToNearestTarget;
		public WeaponTypes(Storage storage, Dictionary<String, Object> data)
		{
			Storage = storage;
			var getValues = new JsonUtils.GetValues(null, data);
			getValues.Get(out Id, "id");
			// Each display string defaults to empty when its key is missing, and its literal
			// backslash-n pairs become newlines.
			Title = getValues.GetString("title", String.Empty);
			Title = Title.Replace("\\n", "\n");
			Icon = getValues.GetString("icon", String.Empty);
			Icon = Icon.Replace("\\n", "\n");
			Hint = getValues.GetString("hint", String.Empty);
			Hint = Hint.Replace("\\n", "\n");
			// Indexes data directly, so a missing "type" key throws KeyNotFoundException instead
			// of taking a default.
			Type = WeaponKindsConstructor.Create((String)data ["type"]);
			Kind = getValues.GetString("kind", String.Empty);
			Kind = Kind.Replace("\\n", "\n");
			// Builds one SkillsSkill per array element, in order. A non-dictionary element reaches
			// the constructor as null.
			Skills = InitArraySkills(storage, JsonUtils.GetList<Object>(data, "skills"));
			getValues.Get (out _MoneyType, "moneyType");
			getValues.Get (out MinSensitivityDistance, "minSensitivityDistance");
			getValues.Get (out MaxSensitivityDistance, "maxSensitivityDistance");
			getValues.Get (out SensitivityMultiplier, "sensitivityMultiplier");
			getValues.Get (out NeedTarget, "needTarget");
			getValues.Get (out MovementAccuracyModifier, "movementAccuracyModifier");
			getValues.Get (out KeepSameDistanceBetweenTargets, "keepSameDistanceBetweenTargets");
			getValues.Get (out ChangeTargetBySwipe, "changeTargetBySwipe");
			getValues.Get (out SwitchToNearestTarget, "switchToNearestTarget");
		}
		private List<SkillsSkill> InitArraySkills(Storage storage, List<Object> data)
		{
			var array = new List<SkillsSkill>();
			foreach (var value in data)
			{
				array.Add(new SkillsSkill(storage, value as Dictionary<String, object>));
			}
			return array;
		}
		public class SkillsSkill : ContentEntity
		{
			public Storage Storage;
			private readonly String _Skill;
			public SkillsSkill(Storage storage, Dictionary<String, Object> data)
			{
				Storage = storage;
				var getValues = new JsonUtils.GetValues(null, data);
				// Defaults to an empty string when "skill" is missing.
				getValues.Get (out _Skill, "skill", String.Empty);
			}
			/// <summary>
			/// Scans Storage.Skills on every read for the first entry whose Code equals _Skill, and
			/// returns null if none matches.
			/// </summary>
			public Skill Skill
			{
				get {
					foreach (var item in Storage.Skills) 
					{
						if (item.Value.Code == _Skill) 
						{
							return item.Value;
						}
					}
					return null;
				}
			}
		}
	}
}
