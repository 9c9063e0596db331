/*
 * Loads small flag sprites and builds flag mesh resource paths from country codes. The sprite
 * table is filled once from the Resources folder and then reused. Two-letter codes are turned into
 * three-letter codes before any lookup. When a code is missing or unknown, the team colour picks a
 * default flag: blue or red.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace UI.Screens.FightLoadingPvp
{
	public static class FlagUtils
	{
		private const string FLAGS_SPRITES_PATH = "UI/FlagsIcons/UI_FlagsSmall";
		private const string FLAGS_MESHES_PATH = "UI/FlagsMeshes/";

		private const string DEFAULT_BLUE_FLAG_MESH = "flag_EvoBlue_mesh";
		private const string DEFAULT_RED_FLAG_MESH = "flag_EvoRed_mesh";

		/// <summary>
		/// Cache of flag sprites keyed by sprite asset name. It stays null until SmallFlags is
		/// first read.
		/// </summary>
		private static Dictionary<string, Sprite> _smallFlags;

		/// <summary>
		/// Loads every sprite under FLAGS_SPRITES_PATH on first access and keys each one by its
		/// name. If two sprites share a name, the later one replaces the earlier.
		/// </summary>
		private static Dictionary<string, Sprite> SmallFlags
		{
			get
			{
				if (_smallFlags == null)
				{
					_smallFlags = new Dictionary<string, Sprite>();
					Sprite[] resources = Resources.LoadAll<Sprite>(FLAGS_SPRITES_PATH);
					foreach (Sprite sprite in resources)
					{
						_smallFlags[sprite.name] = sprite;
					}
				}

				return _smallFlags;
			}
		}

		public static Sprite GetFlagSprite(string countryCode, Network.Groups team = Network.Groups.Blue)
		{
			string threeLetterCode = CountryCodesHelper.ConvertToThreeLetter(countryCode);

			return GetFlagByThreeLetterCode(threeLetterCode, team);
		}

		/// <summary>
		/// Expects a three-letter code that matches a sprite name. An unknown code falls back to
		/// the sprite named "EVB" for Blue, and to "EVR" for any other team.
		/// </summary>
		public static Sprite GetFlagByThreeLetterCode(string countryCode, Network.Groups team = Network.Groups.Blue)
		{
			if (SmallFlags.ContainsKey(countryCode))
				return SmallFlags[countryCode];

			return team == Network.Groups.Blue ? SmallFlags["EVB"] : SmallFlags["EVR"];
		}

		/// <summary>
		/// An empty code yields the team's default mesh name, which has no FLAGS_MESHES_PATH
		/// prefix. A non-empty code yields the full resource path.
		/// </summary>
		public static string GetFlagMeshName(string twoLetterCountryCode, Network.Groups team)
		{
			if (Utils.IsNonEmpty(twoLetterCountryCode))
			{
				string meshName = CountryCodesHelper.ConvertToThreeLetter(twoLetterCountryCode);
				return FLAGS_MESHES_PATH + meshName;
			}
			else
			{
				return GetDefaultFlagMeshName(team);
			}
		}

		/// <summary>
		/// Only Blue and Red have defaults. Any other team value throws.
		/// </summary>
		private static string GetDefaultFlagMeshName(Network.Groups team)
		{
			switch (team)
			{
				case Network.Groups.Blue:
					return DEFAULT_BLUE_FLAG_MESH;
				case Network.Groups.Red:
					return DEFAULT_RED_FLAG_MESH;
				default:
					throw new ArgumentOutOfRangeException("team", team, null);
			}
		}

		public static Mesh GetDefaultFlagMesh(Network.Groups team)
		{
			string path = FLAGS_MESHES_PATH + GetDefaultFlagMeshName(team);
			
			return Resources.Load<Mesh>(path);
		}

		/// <summary>
		/// Returns whatever Resources.Load gives for the converted code; no default mesh is
		/// substituted here.
		/// </summary>
		public static Mesh GetFlagMesh(string countryCode)
		{
			string meshName = CountryCodesHelper.ConvertToThreeLetter(countryCode);
			Mesh loadedMesh = Resources.Load<Mesh>(FLAGS_MESHES_PATH + meshName);

			return loadedMesh;
		}
	}
}
