/*
 * Build-wide settings that can be read before the core starts: service host names, identifiers and
 * secrets, and fixed flags for the build type.
 */
using Common;
using UnityEngine;
using Yarx;

/// <summary>
/// Содержит все настройки для запуска игры, которые доступны до инициализации ядра
/// </summary>
public class BuildConfig
{
    public const string AUTH_DOMAIN_NAME = "game-server.example";
    public const string DOMAIN_NAME = "game-server.example";
    public const string CONTENT_DOMAIN_NAME = "game-content.example";
    public const string MRGS_ID = "YOUR_MRGS_ID";
    public const string MRGS_SECRET = "YOUR_MRGS_SECRET";
    public const string OBDELOR_SUPPORT_SECRET = "YOUR_SUPPORT_SECRET";

    /// <summary>
    /// Each flag returns a literal. Only IsProduction is true, so any code that branches on build
    /// type takes the production path.
    /// </summary>
    public static bool IsDev()
    {
        return false;
    }

    public static bool IsTest()
    {
        return false;
    }

    public static bool IsRelease()
    {
        return false;
    }

    public static bool IsProduction()
    {
        return true;
    }

    public static bool IsExperimental()
    {
        return false;
    }
}
