/*
 * Maps a body-part string from server data to a BodyParts value by exact, case-sensitive match.
 */
using UnityEngine;

namespace ServerData
{
    public class BodyPartsConstructor
    {
        public static BodyParts Create(string value)
        {
            switch (value)
            {
                case "general": return BodyParts.general;
                case "armor": return BodyParts.armor;
                case "critical": return BodyParts.critical;
                case "flesh": return BodyParts.flesh;
                case "mechanical": return BodyParts.mechanical;
                case "organic": return BodyParts.organic;
                // An unknown, differently cased or null string falls through to BodyParts.None and
                // does not throw.
                default: return BodyParts.None;
            }
        } 
    }
}
