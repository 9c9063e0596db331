/*
 * Simulates ripples on a square grid of heights with a damped discrete wave equation and shows the
 * result as a mesh. Start builds the flat grid mesh and a zero-height BoxCollider. Each Update
 * steps the simulation, writes the heights into vertex y values, rebuilds normals and tangents,
 * and reuploads the mesh. While the left mouse button is held, it also adds a drop where a
 * main-camera ray hits. All grid arrays use index x + z * VertexCount.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class WaterFluid : MonoBehaviour {
	private Mesh _mesh;
	private Vector3[] _normals;
	private Vector4[] _tangents;
	private int[] _triangles;
	private Vector2[] _uv;
	private Vector3[] _vertices;

	private float[] _u;
	private float[] _u1;
	private float[] _v;

	private float _cellSize;
	public int VertexCount = 32;
	public float Size = 10;
	public float WaveSpeed = 10;
	public float Damping = 0.5f;

	public int DropRadius = 1;
	public float DropH = -0.1f;

	public Material Material;

	void Start() {
		// Инициализируем поле:
		_u = new float[VertexCount * VertexCount];
		_u1 = new float[VertexCount * VertexCount];
		_v = new float[VertexCount * VertexCount];

		_mesh = new Mesh();
		_vertices = new Vector3[VertexCount * VertexCount];
		_normals = new Vector3[VertexCount * VertexCount];
		_tangents = new Vector4[VertexCount * VertexCount];
		_uv = new Vector2[VertexCount * VertexCount];
		int trisNum = (VertexCount - 1) * (VertexCount - 1) * 6;
		_triangles = new int[trisNum];

		// This is the spacing between grid points, and VertexCount must be at least 2; Size 10
		// with 32 vertices gives 10 / 31, about 0.32.
		_cellSize = Size / (VertexCount - 1);
		for (int x = 0; x < VertexCount; x++) {
			for (int z = 0; z < VertexCount; z++) {
				int vi = x + z * VertexCount;

				_vertices[vi] = new Vector3(x * _cellSize - Size / 2, 0, z * _cellSize - Size / 2);
				_normals[vi] = Vector3.up;
				_tangents[vi] = new Vector4(1, 0, 0, 1);
				_uv[vi] = new Vector2((float) x / VertexCount, (float) z / VertexCount);
			}
		}

		int ti = 0;
		for (int _z = 0; _z < VertexCount - 1; _z++) {
			for (int _x = 0; _x < VertexCount - 1; _x++) {
				int i0 = _x + _z * VertexCount;           // 0
				int i1 = (_x + 1) + _z * VertexCount;     // |\
				int i2 = _x + (_z + 1) * VertexCount;     // 2 1
				int i3 = (_x + 1) + (_z + 1) * VertexCount;					// \|
				                                          // 3(2)
				_triangles[ti++] = i2;
				_triangles[ti++] = i1;
				_triangles[ti++] = i0;

				_triangles[ti++] = i2;
				_triangles[ti++] = i3;
				_triangles[ti++] = i1;
			}
		}

		_mesh.vertices = _vertices;
		_mesh.triangles = _triangles;
		_mesh.normals = _normals;
		_mesh.uv = _uv;

		GetComponent<MeshFilter>().mesh = _mesh;
		var mr = GetComponent<MeshRenderer>();
		mr.material = Material;

		var bc = gameObject.AddComponent<BoxCollider>();
		bc.size = new Vector3(Size, 0, Size);
		bc.center = new Vector3();
	}

	void Update() {
		UpdateFluid();

		var bc = GetComponent<BoxCollider>();
		bc.size = new Vector3(Size, 0, Size);

		int vi = 0;
		for (int x = 0; x < VertexCount; x++) {
			for (int z = 0; z < VertexCount; z++) {
				vi = x + z * VertexCount;

				_vertices[vi] = new Vector3(x * _cellSize - Size / 2, _u[vi], z * _cellSize - Size / 2);
			}
		}

		// Only points with a right and a far neighbour get new normals; with height steps a along
		// x and b along z, the cross product gives (-a, 1, -b) before normalizing.
		for (int _z = 0; _z < VertexCount - 1; _z++) {
			for (int _x = 0; _x < VertexCount - 1; _x++) {
				vi = _x + _z * VertexCount;
				int
					vi1 = (_x + 1) + _z * VertexCount,
					vi2 = _x + (_z + 1) * VertexCount;

				float
					y0 = _vertices[vi].y,
					y1 = _vertices[vi1].y,
					y2 = _vertices[vi2].y;

				Vector3
					tangent = new Vector3(1, y1 - y0, 0),
					bitangent = new Vector3(0, y2 - y0, 1);

				var n = Vector3.Cross(bitangent, tangent);
				_normals[vi] = n.normalized;
				_tangents[vi] = (Vector4) tangent.normalized + new Vector4(0, 0, 0, 1);
			}
		}

		_mesh.Clear();
		_mesh.vertices = _vertices;
		_mesh.triangles = _triangles;
		_mesh.normals = _normals;
		_mesh.tangents = _tangents;
		_mesh.uv = _uv;

		if (Input.GetMouseButton(0)) {
			RaycastHit hit;
			var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			if (Physics.Raycast(ray, out hit)) {
				AddDrop(hit.point, DropRadius, DropH);
			}
		}
	}

	public void AddDrop(Vector3 worldPos, int radius, float h) {
		var localPos = transform.InverseTransformPoint(worldPos)
		               + GetComponent<BoxCollider>().size / 2;

		// Shifting by half the collider size puts the grid corner at zero, so dividing by the
		// spacing and truncating gives the cell under the hit.
		var vPos = localPos / _cellSize;
		int x = (int) vPos.x;
		int z = (int) vPos.z;
		
		float radSq = radius*radius;

		// The square spans radius cells before the centre and radius - 1 after it, and the
		// distance test trims corners: radius 1 touches (x-1,z), (x,z-1) and (x,z), but not
		// (x-1,z-1), whose squared distance is 2.
		for (int _x = x - radius; _x < x + radius; _x++) {
			for (int _z = z - radius; _z < z + radius; _z++) {
				int i = _x + _z * VertexCount;

				if (_x < 0 || _z < 0 || _x > VertexCount - 1 || _z > VertexCount - 1)
					continue;

				float dxSq = Mathf.Abs(_x - x)*Mathf.Abs(_x - x);
				float dzSq = Mathf.Abs(_z - z)*Mathf.Abs(_z - z);
				if (dxSq + dzSq > radSq)
					continue;

				_u1[i] += h;
			}
		}
	}

	void UpdateFluid() {
		float c2 = Mathf.Pow(WaveSpeed, 2);
		float hSq = Mathf.Pow(_cellSize, 2);
		// The step is capped just under spacing / WaveSpeed to keep the explicit scheme stable;
		// spacing 0.32 and speed 10 allow about 0.032 seconds.
		float dt = Mathf.Clamp(Time.deltaTime, 0, _cellSize / WaveSpeed * .99f);

		for (int x = 0; x < VertexCount; x++) {
			for (int z = 0; z < VertexCount; z++) {
				int i = x + z * VertexCount;
				// Velocity grows with the five-point Laplacian of _u1; neighbours outside the grid
				// read as zero height through GetU1.
				_v[i] += dt * c2 *
					(GetU1(x - 1, z) + GetU1(x + 1, z) + GetU1(x, z - 1) + GetU1(x, z + 1) -
					 4 * _u1[i]) / hSq;

				_u[i] = _u1[i] + dt * _v[i];
			}
		}

		for (int i = 0; i < _u.Length; i++) {
			// Heights are scaled by Damping before becoming the next input, so with 0.5 an
			// undisturbed wave loses half its height per step.
			_u1[i] = _u[i] * Damping;
		}
	}

	float GetU1(int i, int j) {
		if (i < 0 || i > VertexCount - 1 || j < 0 || j > VertexCount - 1)
			return 0;
		return _u1[i + j * VertexCount];
	}
}
