// Stand-in for the engine's UnityEngine.Camera: holds its settings and projects through its transform; renders nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye
        {
            Left,
            Right,
            Mono
        }

        private static readonly List<Camera> s_enabled = new List<Camera>();

        private float _fieldOfView = 60f;
        private float _nearClipPlane = 0.3f;
        private float _farClipPlane = 1000f;
        private float _orthographicSize = 5f;
        private float _aspect = -1f;
        private Rect _rect = new Rect(0f, 0f, 1f, 1f);
        private bool _customProjection;
        private Matrix4x4 _projectionMatrix;
        private bool _customWorldToCamera;
        private Matrix4x4 _worldToCameraMatrix;
        private readonly Dictionary<CameraEvent, List<CommandBuffer>> _commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public float fieldOfView
        {
            get { return _fieldOfView; }
            set { _fieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return _nearClipPlane; }
            set { _nearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return _farClipPlane; }
            set { _farClipPlane = value; }
        }

        public bool orthographic { get; set; }

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        public RenderTexture targetTexture { get; set; }

        public DepthTextureMode depthTextureMode { get; set; }

        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

        public bool useOcclusionCulling { get; set; } = true;

        public bool allowHDR { get; set; }

        public Rect pixelRect
        {
            get
            {
                float w = TargetWidth();
                float h = TargetHeight();
                return new Rect(_rect.x * w, _rect.y * h, _rect.width * w, _rect.height * h);
            }
            set
            {
                float w = TargetWidth();
                float h = TargetHeight();
                _rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth
        {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        public float aspect
        {
            get
            {
                if (_aspect > 0f)
                {
                    return _aspect;
                }
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { _aspect = value; }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (_customProjection)
                {
                    return _projectionMatrix;
                }
                if (orthographic)
                {
                    float h = _orthographicSize;
                    float w = h * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, _nearClipPlane, _farClipPlane);
                }
                return Matrix4x4.Perspective(_fieldOfView, aspect, _nearClipPlane, _farClipPlane);
            }
            set
            {
                _customProjection = true;
                _projectionMatrix = value;
            }
        }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (_customWorldToCamera)
                {
                    return _worldToCameraMatrix;
                }
                // Camera space looks down -z, as in OpenGL.
                Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
                Matrix4x4 camToWorld = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
                return flip * camToWorld.inverse;
            }
            set
            {
                _customWorldToCamera = true;
                _worldToCameraMatrix = value;
            }
        }

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return worldToCameraMatrix.inverse; }
        }

        public static Camera main
        {
            get
            {
                for (int i = 0; i < s_enabled.Count; i++)
                {
                    Camera cam = s_enabled[i];
                    if (cam != null && cam.CompareTag("MainCamera"))
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        public static Camera current { get; internal set; }

        internal override void OnEngineEnable()
        {
            if (!s_enabled.Contains(this))
            {
                s_enabled.Add(this);
            }
            base.OnEngineEnable();
        }

        internal override void OnEngineDisable()
        {
            s_enabled.Remove(this);
            base.OnEngineDisable();
        }

        private float TargetWidth()
        {
            return targetTexture != null ? targetTexture.width : Screen.width;
        }

        private float TargetHeight()
        {
            return targetTexture != null ? targetTexture.height : Screen.height;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 camPos = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(camPos.x, camPos.y, camPos.z, 1f);
            float w = clip.w != 0f ? clip.w : 1f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -camPos.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            // position.z is the distance in front of the camera.
            float ndcX = position.x * 2f - 1f;
            float ndcY = position.y * 2f - 1f;
            Vector3 camPos;
            if (orthographic)
            {
                float h = _orthographicSize;
                float w = h * aspect;
                camPos = new Vector3(ndcX * w, ndcY * h, -position.z);
            }
            else
            {
                float tanHalf = Mathf.Tan(_fieldOfView * Mathf.Deg2Rad * 0.5f);
                camPos = new Vector3(ndcX * tanHalf * aspect * position.z, ndcY * tanHalf * position.z, -position.z);
            }
            return cameraToWorldMatrix.MultiplyPoint3x4(camPos);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, _nearClipPlane));
                return new Ray(origin, transform.forward);
            }
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, _nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, _nearClipPlane + 1f));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
        {
            float tanHalf = Mathf.Tan(_fieldOfView * Mathf.Deg2Rad * 0.5f);
            float asp = aspect;
            Vector2[] points = new Vector2[]
            {
                new Vector2(viewport.xMin, viewport.yMin),
                new Vector2(viewport.xMin, viewport.yMax),
                new Vector2(viewport.xMax, viewport.yMax),
                new Vector2(viewport.xMax, viewport.yMin)
            };
            // This fills only as many corners as the array holds, whereas Unity throws when
            // outCorners has fewer than four elements.
            for (int i = 0; i < 4 && i < outCorners.Length; i++)
            {
                // The eye argument is never read, so every eye gets the mono frustum, whereas
                // Unity uses that eye's own projection for a stereo camera.
                float nx = points[i].x * 2f - 1f;
                float ny = points[i].y * 2f - 1f;
                if (orthographic)
                {
                    outCorners[i] = new Vector3(nx * _orthographicSize * asp, ny * _orthographicSize, z);
                }
                else
                {
                    outCorners[i] = new Vector3(nx * tanHalf * asp * z, ny * tanHalf * z, z);
                }
            }
        }

        // Nothing is drawn.
        public void Render()
        {
        }

        public void CopyFrom(Camera other)
        {
            _fieldOfView = other._fieldOfView;
            _nearClipPlane = other._nearClipPlane;
            _farClipPlane = other._farClipPlane;
            _orthographicSize = other._orthographicSize;
            _aspect = other._aspect;
            _rect = other._rect;
            _customProjection = other._customProjection;
            _projectionMatrix = other._projectionMatrix;
            _customWorldToCamera = other._customWorldToCamera;
            _worldToCameraMatrix = other._worldToCameraMatrix;
            orthographic = other.orthographic;
            depth = other.depth;
            cullingMask = other.cullingMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture;
            depthTextureMode = other.depthTextureMode;
            renderingPath = other.renderingPath;
            useOcclusionCulling = other.useOcclusionCulling;
            allowHDR = other.allowHDR;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        public Shader replacementShader { get; private set; }

        public string replacementTag { get; private set; }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            replacementShader = shader;
            this.replacementTag = replacementTag;
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (!_commandBuffers.TryGetValue(evt, out list))
            {
                list = new List<CommandBuffer>();
                _commandBuffers[evt] = list;
            }
            list.Add(buffer);
        }

        public void RemoveCommandBuffers(CameraEvent evt)
        {
            _commandBuffers.Remove(evt);
        }
    }
}
