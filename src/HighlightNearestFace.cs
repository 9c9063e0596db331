/*
 * Builds a 25 by 25 ProBuilder plane of side travel and moves this object along a Perlin-noise
 * path over it. Each frame it colours the face whose centre is nearest blue and restores the
 * previous one to white.
 */
using UnityEngine;
using ProBuilder2.Common;

public class HighlightNearestFace : MonoBehaviour
{
	private pb_Object target;
	private pb_Face nearest;

	public float travel = 50f;
	public float speed = .2f;

	void Start ()
	{
		target = pb_ShapeGenerator.PlaneGenerator(travel, travel, 25, 25, Axis.Up, false);
		target.SetFaceMaterial(target.faces, pb_Constant.DefaultMaterial);
		target.transform.position = new Vector3(travel * .5f, 0f, travel * .5f);
		target.ToMesh();
		target.Refresh();

		Camera cam = Camera.main;
		cam.transform.position = new Vector3(25f,40f,0f);
		cam.transform.localRotation = Quaternion.Euler(new Vector3(65f, 0f, 0f));
	}

	void Update ()
	{
		float t = Time.time * speed;
		// PerlinNoise returns about 0 to 1, so x and z range over roughly 0 to travel at a fixed
		// height of 2.
		Vector3 worldPositionTravel = new Vector3(Mathf.PerlinNoise(t, t) * travel, 2f, Mathf.PerlinNoise(t+1f, t+1f) * travel);

		transform.position = worldPositionTravel;

		if(target == null)
		{
			Debug.LogWarning("Missing the ProBuilder Mesh target!");
			return;
		}

		// Face centres are computed from local-space vertices, so the point is converted into the
		// plane's local space to match.
		Vector3 localPoint = target.transform.InverseTransformPoint(transform.position);

		if(nearest != null)
			target.SetFaceColor(nearest, Color.white);

		int len = target.faces.Length;
		float dist = float.PositiveInfinity;
		nearest = target.faces[0];

		for(int i = 0; i < len; i++)
		{
			float n = Vector3.Distance(localPoint, FaceCenter(target, target.faces[i]));
			if(n < dist)
			{
				dist = n;
				nearest = target.faces[i];
			}
		}

		target.SetFaceColor(nearest, Color.blue);
		target.RefreshColors();
	}

	Vector3 FaceCenter(pb_Object pb, pb_Face face)
	{
		Vector3[] v = pb.vertices;

		Vector3 center = Vector3.zero;

		// Each distinct vertex counts once, so vertices shared by the face's triangles are not
		// weighted twice.
		foreach(int i in face.distinctIndices)
		{
			center.x += v[i].x;
			center.y += v[i].y;
			center.z += v[i].z;
		}

		float div = face.distinctIndices.Length;

		center.x /= div;
		center.y /= div;
		center.z /= div;

		return center;
	}
}
