/*
 * Draws the spawn points for three pickup kinds as gizmo spheres of radius 0.5: green for medical
 * kits, red for grenades and blue for launchers. The prefab, timer and group fields are only data
 * held here.
 */
using Network;
using UnityEngine;

public class CollectedObjectDescription : MonoBehaviour
{
	public Transform[] MedicalKits;  
	public Transform[] Grenades;
	public Transform[] Launchers;

	public GameObject Prefab;

	public float SpawnTimer;

	public Groups Group;

	void OnDrawGizmos()
	{
		Color color = Gizmos.color;

		Gizmos.color = Color.green;
		foreach (Transform kit in MedicalKits)
		{
			Gizmos.DrawSphere(kit.transform.position, 0.5f);
		}

		Gizmos.color = Color.red;
		foreach (Transform grenade in Grenades)
		{
			Gizmos.DrawSphere(grenade.transform.position, 0.5f);
		}

		Gizmos.color = Color.blue;
		foreach (Transform launcher in Launchers)
		{
			Gizmos.DrawSphere(launcher.transform.position, 0.5f);
		}

		// Restores the gizmo color that was set before this method ran.
		Gizmos.color = color;
	}
}
