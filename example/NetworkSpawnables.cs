// The engine's part of the online fights' art: the network spawnable-objects asset (Resources "SpawnableObjects") and the
// blank placeholder prefabs the fight spawns, each carrying the asset id the asset lists it under.
using System;
using System.Collections.Generic;
using System.Reflection;
using Network;
using UnityEngine;

namespace Example
{
    public static class NetworkSpawnables
    {
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static void Create()
        {
            var spawnables = ScriptableObject.CreateInstance<SpawnableObjects>();
            // The PvP arena of the fight tables (TestArena, key Main): its logic layer with one map point and its static
            // layer, shared by the server's games; the unit the players and bots are made of.
            GameObject logic = Spawnable(spawnables, "Scenes/TestArena_Main_World.prefab", typeof(SpawnObject));
            StartObjects.Child(logic, "Point1").AddComponent<MapPoint>().Id = 1;
            Spawnable(spawnables, "Scenes/TestArena__World.prefab", typeof(SpawnObject), typeof(UnityEngine.Networking.NetworkIdentity), typeof(ConnectionIdentity));
            Spawnable(spawnables, "Units/Hero", typeof(Animator), typeof(Unit));
            Spawnable(spawnables, "Weapons/Gun", typeof(Weapon));
            Resources.AddPlaceholder("Fx/Trajectory", StartObjects.Prefab("Trajectory"));
            Resources.AddPlaceholder(SpawnableObjects.RESOURCE_PATH, spawnables);
        }

        private static GameObject Spawnable(SpawnableObjects spawnables, string path, params Type[] components)
        {
            GameObject prefab = StartObjects.Prefab(path);
            string assetId = (spawnables.Objects.Count + 1).ToString("x32");
            StartObjects.Set(Serialized(prefab.AddComponent<AssetId>()), "_assetId", assetId);
            foreach (Type component in components)
            {
                Serialized(prefab.AddComponent(component));
            }
            var item = new SpawnableObjects.Item { Path = path };
            StartObjects.Set(item, "_assetId", assetId);
            spawnables.Objects.Add(item);
            Resources.AddPlaceholder(path, prefab);
            return prefab;
        }

        // A component as the engine's serializer loads it: no serialized array, list or string is left null.
        private static Component Serialized(Component component)
        {
            for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Fields))
                {
                    if ((!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly || field.GetValue(component) != null)
                    {
                        continue;
                    }
                    if (field.FieldType.IsArray)
                    {
                        field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                    }
                    else if (field.FieldType == typeof(string))
                    {
                        field.SetValue(component, string.Empty);
                    }
                    else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        field.SetValue(component, Activator.CreateInstance(field.FieldType));
                    }
                }
            }
            return component;
        }
    }
}
