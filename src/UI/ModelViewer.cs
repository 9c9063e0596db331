/*
 * Renders a Resources prefab into a pooled RenderTexture on request: while enabled it listens for
 * EVENT_GET_PREVIEW_TEXTURE with a path, a callback and a size, instantiates the prefab under
 * _root, renders the camera once and hands the texture to the callback.
 */
using Yarx;
using System;
using Assets.Scripts.Common;
using UnityEngine;

namespace UI
{
	[RequireComponent(typeof(Camera))]
	public class ModelViewer: MonoBehaviour
	{
		public const string EVENT_GET_PREVIEW_TEXTURE = "ModelViewr.getPreviewTexture";

		[SerializeField]
		private Transform _root;

		private CompositeDisposable _subscriptions;

		private Camera _camera;

		public void OnEnable()
		{
			if (_camera == null)
			{
				_camera = GetComponent<Camera>();
			}

			// The camera stays off and only draws through the explicit Render call.
			_camera.enabled = false;
			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(CommandsStreams.Main.Subscribe<string, Action<RenderTexture>, Vector2>(EVENT_GET_PREVIEW_TEXTURE, OnGetPreviewTexture));
		}

		public void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnDestroy()
		{
			_camera.targetTexture = null;
		}

		private void OnGetPreviewTexture(string path, Action<RenderTexture> action, Vector2 size)
		{
			GameObject prefab = Resources.Load<GameObject>(path);
			if (prefab != null)
			{
				RenderTexture rt = Singleton<Common.TexturesPool>.Instance.GetTexture(size);

				_camera.enabled = true;
				_camera.targetTexture = rt;

				// Old previews are hidden first so only the new instance is visible to Render.
				foreach (Transform child in _root)
				{
					child.gameObject.SetActive(false);
				}

				Utils.DestroyAllChilds(_root, (_) => true);
				GameObject instance = Instantiate(prefab, _root, false);
				Transform instanceTransform = instance.transform;
				// When the prefab has children, its first child is moved directly under _root and
				// centred there.
				if (instanceTransform.childCount > 0)
				{
					instanceTransform = instanceTransform.GetChild(0);
				}

				instanceTransform.SetParent(_root, false);
				instanceTransform.transform.localPosition = Vector3.zero;

				_camera.Render();

				action(rt);

				_camera.targetTexture = null;
				_camera.enabled = false;
			}
		}
	}
}
