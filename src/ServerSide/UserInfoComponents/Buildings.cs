/*
 * Creates the building controllers for the warehouse and the reactor from Storage, and routes the
 * "buildings" section of server data to both of them. Each controller then picks out its own
 * sub-key ("storage" or "reactor"), and Dispose releases both.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;

namespace ServerSide.UserInfoComponents
{
    public class Buildings : IDisposable
    {
        public const string BUILDING_KEY = "buildings";
        const string REACTOR_KEY = "reactor";
        const string WAREHOUSE_KEY = "storage";

        readonly Storage _storage;

        public Buildings()
        {
            _storage = Storage.GetStorage();
            WarehouseController = new BuildingController<Building.Warehouse>(_storage, WAREHOUSE_KEY, Building.BuildingTypeE.Storage);
            ReactorController = new ReactorController(_storage, REACTOR_KEY, Building.BuildingTypeE.Reactor);
        }

        public BuildingController<Building.Warehouse> WarehouseController { get; private set; }
        public ReactorController ReactorController { get; private set; }

        public void UpdateBuildings(Dictionary<string, object> data)
        {
            // The whole section is passed on, and each controller ignores it when its own key is
            // missing.
            if (data.ContainsKey(BUILDING_KEY))
            {
                var buildings = JsonUtils.JsonGetDict(BUILDING_KEY, data);
                ReactorController.Update(buildings);
                WarehouseController.Update(buildings);
            }
        }

        public void Dispose()
        {
            ReactorController.Dispose();
            WarehouseController.Dispose();
        }
    }
}
