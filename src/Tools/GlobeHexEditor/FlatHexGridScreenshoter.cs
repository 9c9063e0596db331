/*
 * Renders a GlobeEditorGrid to a Texture2D through a dedicated screenshot camera. Awake records
 * the current main camera and sets up a HexFactory parented to this object. MakeScreenshot clears
 * hex labels through the command stream and hands the camera enable flags, the MainCamera tag and
 * the canvas world camera to the screenshot camera. It then builds one hex per grid cell, renders
 * into a temporary RenderTexture and copies the result into a new Texture2D. Finally it destroys
 * the hexes, clears labels again and gives everything back to the recorded camera, so _oldCamera
 * from Awake must be set before any call.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using Utils = Assets.Scripts.Common.Utils;

namespace Tools.GlobeHexEditor
{
    public class FlatHexGridScreenshoter : MonoBehaviour
    {
        private const string MAIN_CAMERA_TAG = "MainCamera";
        private const string UNTAGGED_TAG = "Untagged";
        [SerializeField] private Camera _screenshotCamera;
        [SerializeField] private Material _hexMaterial;
        [SerializeField] private Canvas _canvas;
        [SerializeField] private float _hexRadius = 0.3f;
        
        private List<GlobeEditorHex> _hexes = new List<GlobeEditorHex>();
        private readonly HexFactory _factory = new HexFactory();
        private Camera _oldCamera;

        private void Awake()
        {
            // Camera.main resolves to an enabled camera tagged MainCamera, so it is read once
            // here, before SwitchCameras moves that tag.
            _oldCamera = Camera.main;
            this._factory.Initialize(0, this._hexRadius, transform, this._hexMaterial, true);
        }

        public Texture2D MakeScreenshot(GlobeEditorGrid grid, int width, int height)
        {
            CommandsStreams.Main.OnNext("HexLabels.clear");
            SwitchCameras(true);
            foreach (var hex in grid.Hexes)
            {
                var editorHex = _factory.CreateHex(hex.Id, hex.X, hex.Y);
                // Layer 2 is Unity's built-in Ignore Raycast layer, so the temporary hexes do not
                // take raycast hits.
                editorHex.gameObject.layer = 2;
                this._hexes.Add(editorHex);
            }
            SetHexesAddedFlag(_hexes);

            var tempTexture = RenderTexture.GetTemporary(width, height);
            this._screenshotCamera.targetTexture = tempTexture;
            this._screenshotCamera.Render();

            var resultTexture = new Texture2D(width, height);
            // ReadPixels copies from RenderTexture.active, so the temporary texture has to be made
            // active first.
            RenderTexture.active = tempTexture;
            resultTexture.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
            resultTexture.Apply();
            // The camera lets go of the temporary texture before it is released back to the pool.
            this._screenshotCamera.targetTexture = null;
            RenderTexture.ReleaseTemporary(tempTexture);

            foreach (GlobeEditorHex globeEditorHex in this._hexes)
            {
                Destroy(globeEditorHex.gameObject);
            }
            
            CommandsStreams.Main.OnNext("HexLabels.clear");
            SwitchCameras(false);

            this._hexes.Clear();
            return resultTexture;
        }

        public static void SetHexesAddedFlag(List<GlobeEditorHex> hexes)
        {
            foreach (var hex in hexes)
            {
                hex.MarkAsAdded();
            }
        }

        private void SwitchCameras(bool shouldSwitchToScreenshotCamera)
        {
            _oldCamera.enabled = !shouldSwitchToScreenshotCamera;
            _screenshotCamera.enabled = shouldSwitchToScreenshotCamera;

            if (shouldSwitchToScreenshotCamera)
            {
                _oldCamera.gameObject.tag = UNTAGGED_TAG;
                _screenshotCamera.gameObject.tag = MAIN_CAMERA_TAG;
                _canvas.worldCamera = _screenshotCamera;
            }
            else
            {
                _screenshotCamera.gameObject.tag = UNTAGGED_TAG;
                _oldCamera.gameObject.tag = MAIN_CAMERA_TAG;
                _canvas.worldCamera = _oldCamera;
            }
        }
    }
}
