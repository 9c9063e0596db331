using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// PlayerPrefs for the value types it lacks: a bool is kept as 0 or 1, a DateTime as its binary
/// form in a string.
/// </summary>
public static class PlayerPrefsUtility
{
    public static bool GetBool(string key)
    {
        return PlayerPrefs.GetInt(key, 0) != 0;
    }

    public static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    /// <summary>
    /// DateTime.MinValue when nothing is stored under the key.
    /// </summary>
    public static DateTime GetDateTime(string key)
    {
        long binary;
        if (!long.TryParse(PlayerPrefs.GetString(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out binary))
            return DateTime.MinValue;

        return DateTime.FromBinary(binary);
    }

    public static void SetDateTime(string key, DateTime value)
    {
        PlayerPrefs.SetString(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }
}
