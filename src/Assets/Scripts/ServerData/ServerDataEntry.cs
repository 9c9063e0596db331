/*
 * Base type for server data entries keyed by an integer Id, which also serves as the hash code,
 * plus a helper that upper-cases a string's first character, e.g. "weaponDamage" to
 * "WeaponDamage".
 */
using System;

namespace Assets.Scripts.ServerData
{
    public class ServerDataEntry
    {
        public readonly int Id;

        internal ServerDataEntry(int id)
        {
            Id = id;
        }

        public virtual bool IsHasMinMaxVersions
        {
            get => false; 
        }

        public override int GetHashCode()
        {
            return Id;
        }
    }

    internal static class ServerDataGeneratorExtensions
    {
        internal static string CamelName(this string name)
        {
            return name.Substring(0, 1).ToUpper() + name.Substring(1);
        }
    }
}
