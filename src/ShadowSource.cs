/*
 * Renders a depth shadow map from this object's orthographic camera and feeds it to a set of
 * collected materials. Each LateUpdate builds a world box, either around the bound points or
 * spanning the main camera's view, moves it into the light's local space and fits the projection
 * to it. It then pushes the map, the world-to-map matrix and the bias and strength to the
 * materials. Casters arrive over the command stream, and quality settings in Awake pick the
 * resolution or turn shadows off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ImageEffects;
using UI;
using UnityEngine;
using Yarx;
using Debug = UnityEngine.Debug;

public class ShadowSource : MonoBehaviour
{
	/// <summary>
	/// Each value is the texture side length in pixels; Start casts it straight into the render
	/// texture size.
	/// </summary>
	public enum Resolution
	{
		Resolution1024x1024 = 1024,
		Resolution2048x2048 = 2048
	}

	public const string EVENT_UPDATE = "ShadowSource.update";
	
	public const string EVENT_SET_FORWARD_DISTANCE = "ShadowSource.setForwardDistance";
	public const string EVENT_RESET_FORWARD_DISTANCE = "ShadowSource.resetForwardDistance";

	public ShadowSource.Resolution ShadowMapResolution = ShadowSource.Resolution.Resolution1024x1024;

	public List<GameObject> Terrain;

	[Range(0f, 1f)]
	public float ShadowBias;

	[Range(0f, 1f)]
	public float ShadowStrength = 0.5f;

	[SerializeField]
	[Header("World Shadow Bounds Settings - Bounds From Camera")]
	private float _frontShadowDistance = 10f;

	[SerializeField]
	private float _shadowBoundsHeight = 3f;

	[Header("World Shadow Bounds Settings - Bounds Around Points")]
	[SerializeField]
	private GameObject[] _worldBoundsPoints;
	
	[SerializeField]
	private bool _shouldDrawDebugBounds;
	
	public Color lightmapCorrectColor = new Color(0.25f, 0.25f, 0.25f);

	/// <summary>
	/// The HashSet makes repeated add commands for one object, such as replies to every update
	/// broadcast, do nothing.
	/// </summary>
	private readonly HashSet<GameObject> _casters = new HashSet<GameObject>();

	private List<UnityEngine.Material> _terrainMaterial = new List<UnityEngine.Material>();

	private Camera _camera;

	private Transform _lightTransform;

	private Bounds _pvs;

	private RenderTexture _shadowMap;

	private Matrix4x4 _viewport;

	private Matrix4x4 _shadowMatrix;

	private Vector4 _shadowParameters;

	private CompositeDisposable _subscriptions;

	private Shader _shadowMapShader;
	
	/// <summary>
	/// Captured from the serialized value in OnEnable, so ResetForwardDistance can undo
	/// SetForwardDistance.
	/// </summary>
	private float _defaultFrontShadowDistance;
	
	private DebugShadowMapBoundses _debugShadowMapBoundses = new DebugShadowMapBoundses();

	private void Awake()
	{
		UI.CustomQualitySetting settings = QualitySettingsController.GetQualitySettings();
		// Without settings, the serialized resolution stays in use and shadows stay on.
		if (settings == null)
		{
			UnityEngine.Debug.LogError("Cant find quality settings to correct initialize ShadowSource");
			return;
		}
		ShadowMapResolution = settings.ShadowResolution;

		if (settings.DisableShadows)
		{
			// Turning the component off in Awake also keeps Start and LateUpdate from running, so
			// no shadow map is created.
			this.GetComponent<Camera>().enabled = false;
			this.enabled = false;
		}
	}
	
	private void OnEnable()
	{
		this._defaultFrontShadowDistance = this._frontShadowDistance;
		// The caster set is emptied on each enable. The update broadcast below is published only
		// after subscribing, so casters replying with add commands reach OnAddCaster.
		this._casters.Clear();
		this._subscriptions = new CompositeDisposable
		{
			CommandsStreams.Main.Subscribe<GameObject>("ShadowCasterAndReceiver.addCaster", this.OnAddCaster),
			CommandsStreams.Main.Subscribe<GameObject>("ShadowCasterAndReceiver.removeCaster", this.OnRemoveCaster),
			CommandsStreams.Main.Subscribe<float>(EVENT_SET_FORWARD_DISTANCE, SetForwardDistance),
			CommandsStreams.Main.Subscribe(EVENT_RESET_FORWARD_DISTANCE, ResetForwardDistance)
		};
		CommandsStreams.Main.OnNext("ShadowSource.update");
	}

	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref this._subscriptions);
	}

	void ResetForwardDistance()
	{
		this._frontShadowDistance = this._defaultFrontShadowDistance;
	}

	void SetForwardDistance(float forwardDistance)
	{
		this._frontShadowDistance = forwardDistance;
	}

	private void OnAddCaster(GameObject caster)
	{
		if (caster == null)
		{
			return;
		}
		if (this._casters.Contains(caster))
		{
			return;
		}
		this._casters.Add(caster);
		// Only the first MeshRenderer in the caster or its children is added to Terrain. Materials
		// are gathered from Terrain only in Start, so a caster added after Start does not reach
		// _terrainMaterial.
		if (caster.GetComponentInChildren<MeshRenderer>() != null)
		{
			this.Terrain.Add(caster.GetComponentInChildren<MeshRenderer>().gameObject);
		}
	}
	
	private void OnRemoveCaster(GameObject caster)
	{
		// Removal only touches the caster set; the object earlier added to Terrain stays there.
		if (this._casters.Contains(caster))
		{
			this._casters.Remove(caster);
		}
	}

	private void Start()
	{
		this._shadowMapShader = (Shader)Resources.Load("Shaders/ShadowMapping", typeof(Shader));
		this._lightTransform = this.GetComponent<Transform>();
		this._camera = this.GetComponent<Camera>();
		// Sets the camera up for a depth-only pass: depth clear, drawn before other cameras at
		// depth -100, orthographic, no HDR or occlusion culling, with every object drawn through
		// the ShadowMapping replacement shader.
		this._camera.clearFlags = CameraClearFlags.Depth;
		this._camera.depth = -100f;
		this._camera.depthTextureMode = DepthTextureMode.None;
		this._camera.renderingPath = RenderingPath.Forward;
		this._camera.orthographic = true;
		this._camera.useOcclusionCulling = false;
		this._camera.allowHDR = false;
		this._camera.SetReplacementShader(this._shadowMapShader, string.Empty);
		// A 16-bit depth target at the chosen size. Point filtering keeps depth samples from being
		// blended, and clamping keeps lookups outside the map from wrapping around.
		this._shadowMap = GraphicsWrapper.CreateRenderTexture((int)this.ShadowMapResolution, (int)this.ShadowMapResolution, 16, RenderTextureFormat.Depth);
		this._shadowMap.autoGenerateMips = false;
		this._shadowMap.filterMode = FilterMode.Point;
		this._shadowMap.wrapMode = TextureWrapMode.Clamp;
		this._camera.targetTexture = this._shadowMap;
		// Bias matrix that maps clip space -1..1 to texture space 0..1 on x, y and z. Each
		// coordinate becomes 0.5*v + 0.5, so -1 maps to 0, 0 to 0.5 and 1 to 1.
		this._viewport = Matrix4x4.zero;
		this._viewport.m00 = 0.5f;
		this._viewport.m11 = 0.5f;
		this._viewport.m22 = 0.5f;
		this._viewport.m33 = 1f;
		this._viewport.m03 = 0.5f;
		this._viewport.m13 = 0.5f;
		this._viewport.m23 = 0.5f;
		this._shadowParameters = new Vector4(0f, 0f, 0f, 0f);
		if (this.Terrain != null)
        {
			List<UnityEngine.Material> materials = new List<UnityEngine.Material>();
            for (int i = 0; i < this.Terrain.Count; i++)
            {
                if (this.Terrain[i] != null)
                {
                    Renderer renderer = this.Terrain[i].GetComponent<Renderer>();
                    if (renderer != null)
                    {
                        for (int j = 0; j < renderer.sharedMaterials.Length; j++)
                        {
                            materials.Add(renderer.sharedMaterials[j]);
                        }
                    }

                }

            }
	        // Distinct drops materials shared by several renderers, so each one is updated only
	        // once per frame.
	        this._terrainMaterial = materials.Distinct().ToList();
		}
		this.UpdateMats();
	}
	
	private void LateUpdate()
    {
        // With no main camera this frame is skipped, and the materials keep the values from the
        // last update.
        if (Camera.main == null)
        {
			return;
        }
		this._shadowParameters.x = this.ShadowBias;
		this._shadowParameters.y = this.ShadowStrength;
		this._pvs = GetShadownBoundsInWorldSpace(Camera.main, this._frontShadowDistance);
		_debugShadowMapBoundses.SetBoundBeforeTransformation(this._pvs.center, this._pvs.size);
		this._pvs = this.TransformAABBToShadowSpace(this._pvs);
		Vector3 max = this._pvs.max;
		Vector3 min = this._pvs.min;
		// Near and far come from the box depth in light space, with 100 extra units on far. For
		// example, a box spanning z 2..8 gives near 2 and far 108, so geometry up to 100 units
		// past the box still writes depth.
		this._camera.nearClipPlane = min.z;
		float farClipDistance = max.z + 100f;
		this._camera.farClipPlane = farClipDistance;
		// Orthographic bounds are the light-space box extents themselves, so the map covers
		// exactly the box's x and y range.
		this._camera.projectionMatrix = Matrix4x4.Ortho(min.x, max.x, min.y, max.y, min.z, farClipDistance);
		this._shadowMatrix = this._camera.projectionMatrix * this._camera.worldToCameraMatrix;
		// Chains world to light view to clip to texture space, so a world point inside the box
		// maps to 0..1 map coordinates in x and y and to a 0..1 depth in z.
		this._shadowMatrix = this._viewport * this._shadowMatrix;
		this.UpdateMats();
	}

	Bounds GetShadownBoundsInWorldSpace(Camera playerCamera, float forwardDistance)
	{
		this._debugShadowMapBoundses.SetBoundsPoints(_worldBoundsPoints);
		// Bound points take priority; the camera-based box is used only when the array is null or
		// empty.
		bool isUsingBoundsPoints = this._worldBoundsPoints != null && _worldBoundsPoints.Length > 0;
		if (isUsingBoundsPoints)
		{
			// Starting as a zero-size box at the first point gives the tightest box around all
			// points, instead of one that also contains the origin.
			Bounds bounds = new Bounds(_worldBoundsPoints[0].transform.position, Vector3.zero);
			foreach (GameObject point in _worldBoundsPoints)
			{
				bounds.Encapsulate(point.transform.position);
			}
			return bounds;
		}
		
		Vector3 center = playerCamera.transform.position;

		Vector3 forwardCenter = center + playerCamera.transform.forward * forwardDistance;
		
		// Approximates the horizontal angle as the vertical angle times the aspect ratio. At 60
		// degrees and 16:9 the half angle is about 53.3 degrees, and tan of that times a distance
		// of 10 gives a half-width of about 13.4.
		float halfHorizontalFov = playerCamera.fieldOfView * playerCamera.aspect / 2f;

		// Mathf.Deg2Rad converts degrees to radians; at 45 degrees and distance 10 the half-width
		// is 10 units.
		Vector3 halfWidthOffset = Mathf.Tan(halfHorizontalFov * Mathf.Deg2Rad) * forwardDistance * playerCamera.transform.right;
		Vector3 leftForwardPoint = forwardCenter - halfWidthOffset;
		Vector3 rightForwardPoint = forwardCenter + halfWidthOffset;
		
		this._debugShadowMapBoundses.SetCenterRightLeftPoints(leftForwardPoint, rightForwardPoint, 
			center, forwardDistance);
	
		// The box starts at the camera with height _shadowBoundsHeight centred on it and is
		// widened to the two forward corners. It covers the flat view triangle with that vertical
		// thickness, plus any extra height the corner points add.
		Bounds cameraBounds = new Bounds(center, new Vector3(0f, this._shadowBoundsHeight, 0f));
		cameraBounds.Encapsulate(leftForwardPoint);
		cameraBounds.Encapsulate(rightForwardPoint);
		
		return cameraBounds;
	}

	private void UpdateMats()
	{
		// With no materials nothing is done. Destroyed materials are skipped one by one through
		// Unity's null comparison.
		if (this._terrainMaterial.Count == 0)
		{
			return;
		}
		int i = 0;
		int count = this._terrainMaterial.Count;
		while (i < count)
		{
			if (!(this._terrainMaterial[i] == null))
			{
				this._terrainMaterial[i].SetTexture("_shadowMap", this._shadowMap);
				this._terrainMaterial[i].SetMatrix("_shadowMatrix", this._shadowMatrix);
				this._terrainMaterial[i].SetVector("_shadowParameters", this._shadowParameters);
				this._terrainMaterial[i].SetVector("_lightmapColor", this.lightmapCorrectColor);
			}
			i++;
		}
	}

	private Bounds TransformAABBToShadowSpace(Bounds bounds)
	{
		// Transforms an axis-aligned box by the light's world-to-local matrix and returns the
		// axis-aligned box around the result. The centre is moved as a point, and each new
		// half-extent sums the old extents weighted by the absolute matrix entries of that row.
		// For a 90 degree turn about y, the x and z extents swap.
		Vector3 center = _lightTransform.worldToLocalMatrix.MultiplyPoint3x4(bounds.center);
		Vector3 zero = Vector3.zero;
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				zero[i] += Mathf.Abs(_lightTransform.worldToLocalMatrix[i, j]) * bounds.extents[j];
			}
		}
		Vector3 size = zero * 2f;
		return new Bounds(center, size);
	}

	private void OnDrawGizmos()
	{
		if (!_shouldDrawDebugBounds)
		{
			return;
		}
	}
}
