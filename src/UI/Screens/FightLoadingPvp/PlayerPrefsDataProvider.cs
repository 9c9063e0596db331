/*
 * Implements IDataProvider by passing each call straight to Unity's PlayerPrefs local storage, and
 * Save writes pending changes to disk.
 */
using UnityEngine;

namespace UI.Screens.FightLoadingPvp
{
    public class PlayerPrefsDataProvider : IDataProvider
    {
        public int GetInt(string key, int defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        public void Save()
        {
            PlayerPrefs.Save();
        }
    }
}
