/*
 * Saves the IDs of every technology whose state is not NotAvailable to PlayerPrefs as one
 * comma-joined string, and reads that string back split into IDs.
 */
using System.Linq;
using ServerSide;
using UnityEngine;

namespace UI.Screens.NewItems
{
    public class TechStateStorage
    {
        private const string PREF_TECH_AVAILABLE = "TechAvailable";
        
        public static void SaveAvailableTechnologies()
        {
            var technologies = UserInfo.GetUserInfo().Technologies
                .Where(t => t.State.CurrentValue != UserInfo.Technology.StateE.NotAvailable)
                .Select(t => t.Id.ToString())
                .ToArray();
            
            PlayerPrefs.SetString(PREF_TECH_AVAILABLE, string.Join(",", technologies));
        }

        public static string[] GetAvailableTechologiles()
        {
            // If nothing was saved, or no technology was available, this returns one empty string
            // rather than an empty array.
            return PlayerPrefs.GetString(PREF_TECH_AVAILABLE).Split(new char[] { ',' });
        }
    }
}
