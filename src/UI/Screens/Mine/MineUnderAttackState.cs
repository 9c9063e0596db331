/*
 * Keeps scare progress and leadership for each mine in PlayerPrefs, under keys built from the mine
 * id. LoadOrSetDefault fills the two public fields from stored values, or writes the given
 * defaults when a key is missing. Save overwrites both values and Clear deletes both keys. Each
 * public method flushes with PlayerPrefs.Save.
 */
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.Mine
{
	public class MineUnderAttackState
	{
		public float ScareProgress;
		public int Leadership;

		const string PROGRESS_KEY_PREFS = "ScareProgress{0}";
		const string LEADERSHIP_KEY_PREFS = "MineLeadership{0}";

		public bool LoadOrSetDefault(MineInfo mine, float randomScareProgress, int currentLeadership)
		{
			// Starts true and is ANDed with each key's result, so it stays true only if both keys
			// already existed. E.g. stored progress with missing leadership returns false, and the
			// leadership default is written.
			var result = true;

			var progressKey = Utils.F(PROGRESS_KEY_PREFS, mine.Id);
			result &= LoadOrSetDefault(progressKey, randomScareProgress, out ScareProgress,
				PlayerPrefs.GetFloat,
				PlayerPrefs.SetFloat);

			var leadershipKey = Utils.F(LEADERSHIP_KEY_PREFS, mine.Id);
			result &= LoadOrSetDefault(leadershipKey, currentLeadership, out Leadership,
				PlayerPrefs.GetInt,
				PlayerPrefs.SetInt);

			PlayerPrefs.Save();
			return result;
		}

		/// <summary>
		/// When the key is absent, the default becomes the value, is stored, and false is returned.
		/// Otherwise the stored value is loaded and true is returned.
		/// </summary>
		private bool LoadOrSetDefault<T>(string key, T defaultValue, out T value, System.Func<string, T> load,
			System.Action<string, T> save)
		{
			if (!PlayerPrefs.HasKey(key))
			{
				value = defaultValue;
				save(key, defaultValue);
				return false;
			}

			value = load(key);
			return true;
		}

		public void Save(MineInfo mine, float randomScareProgress, int currentLeadership)
		{
			var progressKey = Utils.F(PROGRESS_KEY_PREFS, mine.Id);
			var leadershipKey = Utils.F(LEADERSHIP_KEY_PREFS, mine.Id);
			PlayerPrefs.SetInt(leadershipKey, currentLeadership);
			PlayerPrefs.SetFloat(progressKey, randomScareProgress);
			PlayerPrefs.Save();
		}

		public void Clear(MineInfo mine)
		{
			var progressKey = Utils.F(PROGRESS_KEY_PREFS, mine.Id);
			var leadershipKey = Utils.F(LEADERSHIP_KEY_PREFS, mine.Id);
			PlayerPrefs.DeleteKey(progressKey);
			PlayerPrefs.DeleteKey(leadershipKey);
			PlayerPrefs.Save();
		}
	}
}
