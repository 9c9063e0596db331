using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// PlayerPrefs for the value types it lacks: a bool is kept as 0 or 1, a DateTime as its binary
/// form in a string.
/// </summary>
public static class PlayerPrefsUtility
{
    public static bool GetBool(string key, bool defaultValue = false)
    {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
    }

    public static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public static DateTime GetDateTime(string key)
    {
        return GetDateTime(key, DateTime.MinValue);
    }

    public static DateTime GetDateTime(string key, DateTime defaultValue)
    {
        long binary;
        if (!long.TryParse(PlayerPrefs.GetString(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out binary))
            return defaultValue;

        return DateTime.FromBinary(binary);
    }

    public static void SetDateTime(string key, DateTime value)
    {
        PlayerPrefs.SetString(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }
}
