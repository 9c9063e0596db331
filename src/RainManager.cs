/*
 * Builds two rain meshes of randomly placed quads and stacks them as children one Size.y apart.
 * Each frame both scroll downward, and a child that falls below -Size.y moves back up to Size.y,
 * so the two cover the box in turn. Quads take the main camera's right vector and facing at the
 * moment each mesh is built, so they do not follow later camera turns.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class RainManager : MonoBehaviour {
	private const int BUFFER_LENGTH = 2;

	private GameObject[] _buffer;

	public int NumberOfParicles = 400;

	public Vector3 Size = Vector3.one;
	public float FallingSpeed = 20f;
	public float ParticleSize = 0.2f;
	public float FlakeRandom = 0.1f;
	public Material Material;

	void Start () {
		_buffer = new GameObject[BUFFER_LENGTH];
		var mats = new[] {
			Material
		};
		for (int i = 0; i < BUFFER_LENGTH; i++) {
			_buffer[i] = new GameObject("Rain" + i);
			_buffer[i].transform.parent = transform;
			_buffer[i].transform.localPosition = new Vector3(0, i * Size.y, 0);
			_buffer[i].transform.localRotation = Quaternion.identity;
			var mf = _buffer[i].AddComponent<MeshFilter>();
			mf.sharedMesh = CreateMesh();
			var mt = _buffer[i].AddComponent<MeshRenderer>();
			mt.sharedMaterials = mats;
		}
	}

	public Mesh CreateMesh() {
		Mesh mesh = new Mesh();
		Vector3 right = Camera.main.transform.right, up = Vector3.up;

		Vector3[] points = new Vector3[4 * NumberOfParicles];
		Vector2[] uvs = new Vector2[4 * NumberOfParicles];
		Vector2[] flake = new Vector2[4 * NumberOfParicles];
		Vector3[] normals = new Vector3[4 * NumberOfParicles];
		int[] indices = new int[6 * NumberOfParicles];
		for (int i = 0; i < NumberOfParicles; i++) {
			int i4 = i * 4, i6 = i * 6;
			Vector3 p = new Vector3(Size.x * Random.value,
			                        Size.y * Random.value,
			                        Size.z * Random.value) - Size * .5f;
			float frandom = Random.value;
			// Each particle quad has a half-width of 0.215 times ParticleSize and a half-height of
			// ParticleSize plus up to FlakeRandom; with the defaults 0.2 and 0.1, that is a
			// half-width of 0.043 and a half-height between 0.2 and 0.3.
			float fscaleDelta = .215f * ParticleSize;
			float fscale = ParticleSize + frandom * FlakeRandom;
			points[i4] = p - right * fscaleDelta - up * fscale;
			points[i4 + 1] = p + right * fscaleDelta - up * fscale;
			points[i4 + 2] = p + right * fscaleDelta + up * fscale;
			points[i4 + 3] = p - right * fscaleDelta + up * fscale;
			normals[i4] = -Camera.main.transform.forward;
			normals[i4 + 1] = -Camera.main.transform.forward;
			normals[i4 + 2] = -Camera.main.transform.forward;
			normals[i4 + 3] = -Camera.main.transform.forward;
			uvs[i4] = new Vector2(0, 0);
			uvs[i4 + 1] = new Vector2(1, 0);
			uvs[i4 + 2] = new Vector2(1, 1);
			uvs[i4 + 3] = new Vector2(0, 1);
			// A per-quad value is stored in uv2 and repeated on all four corners; integer
			// Random.Range excludes its maximum, so x is one of -8, -4, 0 or 4 and y is -1 or 0.
			flake[i4] = new Vector2(UnityEngine.Random.Range(-2, 2) * 4, UnityEngine.Random.Range(-1, 1) * 1);
			flake[i4 + 1] = new Vector2(flake[i4].x, flake[i4].y);
			flake[i4 + 2] = new Vector2(flake[i4].x, flake[i4].y);
			flake[i4 + 3] = new Vector2(flake[i4].x, flake[i4].y);
			// Two triangles per quad, 0-1-2 and 0-2-3, share the diagonal.
			indices[i6] = i4;
			indices[i6 + 1] = i4 + 1;
			indices[i6 + 2] = i4 + 2;
			indices[i6 + 3] = i4;
			indices[i6 + 4] = i4 + 2;
			indices[i6 + 5] = i4 + 3;
		}
		mesh.vertices = points;
		mesh.triangles = indices;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.uv2 = flake;
		mesh.RecalculateBounds();

		return mesh;
	}

	void Update () {
		for (int i = 0; i < BUFFER_LENGTH; i++) {
			var go = _buffer[i];
			go.transform.localPosition -= Vector3.up * Time.deltaTime * FallingSpeed;
			if (go.transform.localPosition.y < -Size.y) {
				Vector3 newPos = go.transform.localPosition;
				newPos.y = 1f * Size.y;
				go.transform.localPosition = newPos;
			}
		}
	}

	void OnDrawGizmos() {
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube(transform.position, Size);
	}
}
