/*
 * Draws point-light volumes into a screen-sized index texture so shaders can look up which lights
 * cover a pixel. Start creates two render textures, sends MainCamera's output into the colour one,
 * and turns this object's own camera into a late, empty camera whose OnPostRender copies that
 * texture out. Each Update sorts the scene's point lights into four channels of at most 40 lights
 * each. It then replaces the command buffer on MainCamera's AfterDepthTexture event with one that
 * draws every light's volume into LightIndexRT and publishes per-light globals. UpdateLights runs
 * first because the buffer-building loops read _lights.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;


[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(Camera))]
public class LightIndexRenderer : MonoBehaviour
{
    /// <summary>
    /// Holds the last instance to run Start; OnDestroy clears it only if it is still this one.
    /// </summary>
    public static LightIndexRenderer I { get; private set; }
    private const   int              CHANNELS_COUNT = 4;
    /// <summary>
    /// Four channels of 40 allow at most 160 lights per frame; any further lights are left out.
    /// </summary>
    private const   int              MAX_LIGHT_PER_CHANNEL = 40;


    /// <summary>
    /// One list per colour channel of LightIndexRT, refilled every Update; a light's position in
    /// its list is the index written for it.
    /// </summary>
    private List<Light>[]      _lights;
    private MeshRenderer       _renderer;
    private Material           _material;
    private Camera             _finalBlitCamera;

    public Camera              MainCamera;
    [System.NonSerialized]
    public RenderTexture       MainCameraRT;
    [System.NonSerialized]
    public RenderTexture       LightIndexRT;
    public Shader              LightVolumeShader;
    public bool                IsPreventOverlapping;

    void Start()
    {
        I = this;
        _lights = new List<Light>[CHANNELS_COUNT];
        for (int i = 0; i < CHANNELS_COUNT; ++i)
            _lights[i] = new List<Light>();

        if (LightVolumeShader != null)
            _material = new Material(LightVolumeShader);

        _renderer = GetComponent<MeshRenderer>();
        _renderer.shadowCastingMode = ShadowCastingMode.Off;
        _renderer.receiveShadows = false;
        _renderer.useLightProbes = false;
        _renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

        // main camera RT
        MainCameraRT = GraphicsWrapper.CreateRenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.Default);
        // 24-bit depth is requested because the light volumes are later depth-tested against this
        // texture's depth buffer.
        MainCameraRT.autoGenerateMips = false;
        MainCameraRT.useMipMap = false;
        MainCameraRT.filterMode = FilterMode.Bilinear;
        MainCameraRT.Create();

        // light index RT
        LightIndexRT                = GraphicsWrapper.CreateRenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
        LightIndexRT.autoGenerateMips    = false;
        LightIndexRT.useMipMap      = false;
        // Point filtering keeps index values from being blended between neighbouring texels when
        // sampled.
        LightIndexRT.filterMode     = FilterMode.Point;
        LightIndexRT.Create();
        
        if (MainCamera != null)
        {
            // auto setup main camera properties
            MainCamera.depthTextureMode = DepthTextureMode.Depth;
            MainCamera.targetTexture    = MainCameraRT;
        }

        // to blit MainCameraRT on the screen we need createa CameraOnPostRender
        _finalBlitCamera                  = GetComponent<Camera>();
        // Depth 1000 makes this camera render after lower-depth cameras. Culling mask 0 and no
        // clearing mean it draws nothing itself and only serves to trigger OnPostRender.
        _finalBlitCamera.depth            = 1000;
        _finalBlitCamera.cullingMask      = 0;
        _finalBlitCamera.clearFlags       = CameraClearFlags.Nothing;
        _finalBlitCamera.useOcclusionCulling = false;
    }


    private void OnDestroy()
    {
        if (I == this)
        {
            I = null;
        }
    }

    private void OnPostRender()
    {
        // Runs after this camera renders, so MainCameraRT is copied out once the main camera has
        // finished drawing into it.
        GraphicsWrapper.Blit(MainCameraRT, null);
    }

    void Update()
    {
        // Skips the frame when any required piece is missing; for example, an unassigned
        // LightVolumeShader means Start never created _material.
        if (MainCamera == null || LightIndexRT == null || LightVolumeShader == null || _material == null || _renderer == null)
            return;

        UpdateLights();
        // Every buffer on this event is removed before the new one is added, so buffers from
        // earlier frames don't pile up.
        MainCamera.RemoveCommandBuffers(CameraEvent.AfterDepthTexture);

        CommandBuffer cb = new CommandBuffer();
        RenderTargetIdentifier lightDepthRT = new RenderTargetIdentifier(LightIndexRT);
        RenderTargetIdentifier mainCameraRT = new RenderTargetIdentifier(MainCameraRT);

        // Colour goes to LightIndexRT while depth comes from MainCameraRT, so light volumes are
        // tested against the scene depth the main camera has already rendered.
        cb.SetRenderTarget(lightDepthRT, mainCameraRT);
        // Only colour is cleared, to 1.0 in every channel. That reads as 255 in an 8-bit channel,
        // above any light index from 0 to 39.
        cb.ClearRenderTarget(false, true, new Color(1.0f, 1.0f, 1.0f, 1.0f));

        for (int channel = 0; channel < CHANNELS_COUNT; ++channel)
        {
            List<Light> lights = _lights[channel];
            for (int i = 0; i < lights.Count; ++i)
            {
                Light pLight = lights[i];
                // Index i is written as i/255 so it maps exactly onto an ARGB32 channel value;
                // light 3 is written as 3/255.
                cb.SetGlobalFloat("_LightIndex", i / 255.0f);

                // we have to scale each light transform if it probe then it need scale for good pass order
                float scale = pLight.range * 2.1f;
                // This rescales the light's own transform every frame; range 10 gives a uniform
                // scale of 21.
                pLight.transform.localScale = new Vector3(scale, scale, scale);

                // The matrix is built by hand from MainCamera and passed as _MVP, and the draw
                // uses submesh 0 with a shader pass number equal to the channel.
                Matrix4x4 mvp = MainCamera.projectionMatrix * MainCamera.worldToCameraMatrix * pLight.transform.localToWorldMatrix;
                cb.SetGlobalMatrix("_MVP", mvp);
                cb.DrawRenderer(_renderer, _material, 0, channel);

            }
        }

        // Binds the index texture globally as _LightIndexMap for shaders that run after this
        // buffer.
        cb.SetGlobalTexture("_LightIndexMap", lightDepthRT);

        // Global names are the channel letter plus the slot; channel 1, slot 3 gives "g_pos3" and
        // "g_color3".
        string PositionTemplate = "{0}_pos{1}";
        string ColorTemplate = "{0}_color{1}";
        string c = "r";
        for (int i = 0; i < CHANNELS_COUNT; ++i)
        {
            // first we need set channel names for arrays for lights info
            switch (i)
            {
                case 0: c = "r"; break;
                case 1: c = "g"; break;
                case 2: c = "b"; break;
                case 3: c = "a"; break;
            }

            // than we fill position and color arrays for each channel
            List<Light> lightsForChannel = _lights[i];
            // All 40 slots per channel are written every frame, and unused slots get a zero
            // position and white colour, so values from earlier frames are overwritten.
            for (int j = 0; j < MAX_LIGHT_PER_CHANNEL; ++j)
            {
                if (j < lightsForChannel.Count)
                {
                    Light pLight = lightsForChannel[j];
                    Vector3 pos = pLight.transform.position;
                    // w carries the attenuation factor from GetAttenuation next to the xyz world
                    // position.
                    Vector4 posAtt = new Vector4(pos.x, pos.y, pos.z, GetAttenuation(pLight));
                    cb.SetGlobalVector(string.Format(PositionTemplate, c, j), posAtt);
                    // Colour is premultiplied by intensity, alpha included; red at intensity 2 is
                    // sent as (2, 0, 0, 2).
                    cb.SetGlobalColor(string.Format(ColorTemplate, c, j), pLight.color * pLight.intensity);
                }
                else
                {
                    cb.SetGlobalVector(string.Format(PositionTemplate, c, j), new Vector3());
                    cb.SetGlobalColor(string.Format(ColorTemplate, c, j), Color.white);
                }
            }
        }


        // Attached at AfterDepthTexture so it executes once MainCamera's depth texture has been
        // rendered.
        MainCamera.AddCommandBuffer(CameraEvent.AfterDepthTexture, cb);
    }

    /// <summary>
    /// Refills the four channel lists from the point lights on the layer index of "Default"; lights
    /// that fit no channel are left out for this frame.
    /// </summary>
    void UpdateLights()
    {
        foreach (List<Light> lights in _lights)
            lights.Clear();

        if (IsPreventOverlapping)
        {
            //place each light in channel with no lights that overlap with the first and with the minimum channel index
            var sortedLights = Light.GetLights(LightType.Point, LayerMask.NameToLayer("Default"))
                                    .OrderByDescending(l => Vector3.Distance(MainCamera.transform.position, l.transform.position));
            // The farthest lights are placed first. Each light goes into the lowest channel that
            // has room and whose lights' spheres don't intersect it (centre distance below the sum
            // of ranges). Two range-5 lights 9 apart overlap; 11 apart they do not.
            sortedLights.ToList().ForEach(l =>
            {
                for (int channel = 0; channel < CHANNELS_COUNT; ++channel)
                {
                    var currentChannel = _lights[channel];

                    if (currentChannel.Count >= MAX_LIGHT_PER_CHANNEL)
                        continue;

                    var overlapsWithAnyInChannel = false;
                    currentChannel.ForEach(it =>
                    {
                        if (Vector3.Distance(l.transform.position, it.transform.position) < l.range + it.range)
                        {
                            overlapsWithAnyInChannel = true;
                        }
                    });

                    if (!overlapsWithAnyInChannel)
                    {
                        currentChannel.Add(l);
                        break;
                    }
                }
            });
        }
        else
        {
            // Without overlap checks, lights fill channel 0 up to 40, then channel 1, and so on,
            // in the order GetLights returns them.
            Light[] lights = Light.GetLights(LightType.Point, LayerMask.NameToLayer("Default"));
            foreach (Light l in lights)
            {
                for (int channel = 0; channel < CHANNELS_COUNT; ++channel)
                {
                    var currentChannel = _lights[channel];
                    if (currentChannel.Count < MAX_LIGHT_PER_CHANNEL)
                    {
                        currentChannel.Add(l);
                        break;
                    }
                }
            }
        }
    }
    // calc attenuation for point light based on range
    float GetAttenuation(Light l)
    {
        const float ATTENUATION_LIMIT = 25.0f;
        // 25 / range²: range 5 gives 1 and range 10 gives 0.25. Multiplied by a squared distance,
        // it equals 25 at the light's range.
        float att = ATTENUATION_LIMIT / (l.range * l.range);
        return att;
    }
}
