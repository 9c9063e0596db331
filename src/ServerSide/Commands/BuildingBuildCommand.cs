/*
 * Builds the "buildingsBuild" request: the constructor keeps the building enum in MetaType, maps
 * it to a lowercase name for "type", and stores the level. MetaType has no AmfProperty, so it is
 * not serialized; BuildingBuildHandler reads it instead.
 */
using System.Collections.Generic;
using ServerData;
using UnityEngine;

namespace ServerSide.Commands
{
    public class BuildingBuildCommand : GameCommandBase 
    {
        public const string EVENT = "buildingsBuild";
        
        public BuildingBuildCommand(Building.BuildingTypeE type, int level) : base(EVENT)
        {
            MetaType = type;
            Type = GetBuildingName(type);
            Level = level;
        }

        public override string CommandEvent => EVENT;

        /// <summary>
        /// This per-instance table is filled by the field initializer before the constructor body
        /// runs, so GetBuildingName can already use it from the constructor.
        /// </summary>
        private Dictionary<Building.BuildingTypeE, string> buildingTypes = new Dictionary<Building.BuildingTypeE, string>()
        {
            { Building.BuildingTypeE.Reactor, "reactor" },
            { Building.BuildingTypeE.Storage, "storage" },
            { Building.BuildingTypeE.Collider, "collider" },
        };

        public Building.BuildingTypeE MetaType { get; private set; }

        [AmfProperty("type")]
        public string Type { get; private set; }
        
        [AmfProperty("level")]
        public int Level { get; private set; }

        /// <summary>
        /// For a type missing from the table, this logs an error, caches "unknown" in this
        /// instance's table and returns "unknown"; the table belongs to one instance, so each new
        /// command logs again.
        /// </summary>
        private string GetBuildingName(Building.BuildingTypeE type)
        {
            if (!buildingTypes.ContainsKey(type))
            {
                Debug.LogError($"{nameof(BuildingBuildCommand)}, Setup building name for type -> {type}");
                buildingTypes[type] = "unknown";
            }

            return buildingTypes[type];
        }
    }
}
