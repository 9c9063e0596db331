/*
 * Replaces a drone icon under a UI parent with a new instance of a prefab loaded from Resources.
 * The old instance is destroyed first, even if the prefab is missing; in that case icon is not
 * reassigned.
 */
using UnityEngine;

namespace UI.Screens.Mine.Drones
{
    public static class DroneIconLoader
    {
        public static void LoadIcon(ref GameObject icon, RectTransform parent, string pathToIcon)
        {
            if (icon != null)
            {
                Object.Destroy(icon);
            }

            GameObject prefab = Resources.Load<GameObject>(pathToIcon);
            if (prefab != null)
                icon = Object.Instantiate(prefab, parent, false);
            else
                Debug.LogWarning($"Cant find prefab with icon at path '{pathToIcon}'");
        }
    }
}
