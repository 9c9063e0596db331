/*
 * Runs a pickup that, outside network clients, checks one assigned unit each frame and collects
 * itself when that unit comes within DISTANCE. Reset places it, stores its type and group, shows
 * the model child for that type and hands the same arguments to RemoteCall along with LocalReset.
 * Collect likewise passes an RPC and an unspawn event to RemoteCall, then hides the object. Spawn,
 * collect and unspawn are announced as events on CommandsStreams.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using Network;

public class CollectedObject : RemoteBehaviour<CollectedObjectNetwork>
{
	public const string EVENT_COLLECT_OBJECT = "CollectedObject.collectObject";
	public const string EVENT_SPAWN_OBJECT = "CollectedObject.spawnObject";
	public const string EVENT_UNSPAWN_OBJECT = "CollectedObject.unspawnObject";
	public const float DISTANCE = 1f;

	[SerializeField] private GameObject _grenadeObject;
	[SerializeField] private GameObject _medicalKitObject;
	[SerializeField] private GameObject _launcherObject;

	public CollectedObjectSpawner Spawner { get; set; }
	[CanBeNull] public Unit CurrentUnit { get; set; }

	public ConsumableType Type { get; private set; }
	public Network.Groups Group { get; private set; }

	private void Update()
	{
		// Nothing happens without an assigned unit.
		if (IsNetworkClient() || CurrentUnit == null)
			return;

		float distance = Vector3.Distance(CurrentUnit.transform.position, transform.position);
		// The test is strict: a unit 0.8 away collects, one exactly 1.0 away does not.
		if (distance < DISTANCE)
		{
			// The event and Spawner.Remove run before Collect deactivates the object.
			CommandsStreams.Server.OnNext(EVENT_COLLECT_OBJECT, Type, CurrentUnit, Spawner);
			Spawner.Remove(gameObject);
			Collect(CurrentUnit.Id);
		}
	}

	public void Reset(Vector3 position, ConsumableType type, Network.Groups group)
	{
		transform.position = position;

		Type = type;
		Group = group;

		gameObject.SetActive(true);
		// Only the child matching the type is shown, and a type matching none of the three hides
		// all of them.
		_grenadeObject.SetActive(type == ConsumableType.Grenade);
		_medicalKitObject.SetActive(type == ConsumableType.FirstAidKit);
		_launcherObject.SetActive(type == ConsumableType.Launcher);

		RemoteCall(() => GetNetwork().CallRpcReset(position, type, group), LocalReset);
	}

	public void LocalReset()
	{
		gameObject.SetActive(true);

		CommandsStreams.Main.OnNext(EVENT_SPAWN_OBJECT, this);
	}

	public void Collect(string unitId)
	{
		RemoteCall(() => GetNetwork().CallRpcCollect(unitId),
		           () => CommandsStreams.Main.OnNext(EVENT_UNSPAWN_OBJECT, this, unitId));

		gameObject.SetActive(false);
	}
}
