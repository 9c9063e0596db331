/*
 * Holds an int per WeaponInfo and one user-level int.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using ServerSide.UserInfoComponents;

public class ExperienceData
{
    public Dictionary<WeaponInfo, int> WeaponExperience;
    public int UserExperience;

    /// <summary>
    /// WeaponExperience stays null until a caller assigns it.
    /// </summary>
    public ExperienceData() { }
}
