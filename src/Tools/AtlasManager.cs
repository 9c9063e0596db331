/*
 * Loads a sprite by its Resources path. It tries the path directly first, then loads every sprite
 * under the parent folder and picks the one whose name equals the path's file name. It returns
 * null for an empty path or when neither attempt finds a match.
 */
using System;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace Tools
{
    public static class AtlasManager
    {
        public static Sprite Load(string spritePath)
        {
            if (string.IsNullOrEmpty(spritePath))
            {
                return null;
            }

            var parentFolder = System.IO.Path.GetDirectoryName(spritePath);
            var spriteName = System.IO.Path.GetFileName(spritePath);

            var sprite = Resources.Load<Sprite>(spritePath);
            if (sprite != null)
            {
                return sprite;
            }

            // The folder fallback runs only when an asset exists at the parent path itself.
            var atlas = Resources.Load<UnityEngine.Object>(parentFolder);
            if (atlas != null)
            {
                var begin = Time.realtimeSinceStartup;
                var sprites = Resources.LoadAll<Sprite>(parentFolder);
                var end = Time.realtimeSinceStartup - begin;
                // Loads of this folder's sprites that take more than half a second are logged as
                // errors.
                if (end > 0.5f)
                {
                    Debug.LogErrorFormat("Sprite = {0}. Loading time = {1}.", spriteName, end);
                }
                return sprites.FirstOrDefault(someSprite => someSprite.name == spriteName);
            }

            return null;
        }
    }
}
