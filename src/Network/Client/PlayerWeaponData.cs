/*
 * Value struct that bundles a weapon's id, capacity, prefab name and kind; the constructor assigns
 * all four fields.
 */
namespace Network.Client
{
	public struct PlayerWeaponData
	{
		public int Id;
		public int Capacity;
		public string Prefab;
		public ServerData.WeaponKinds Type;

		public PlayerWeaponData(int id, int capacity, string prefab, ServerData.WeaponKinds type)
		{
			Id = id;
			Capacity = capacity;
			Prefab = prefab;
			Type = type;
		}
	}
}
