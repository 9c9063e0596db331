/*
 * Shows either a default model or a prefab loaded in the background, displayed as a scaled
 * hologram inside a placeholder. ShowModel records the requested path and asks
 * BackgroundModelLoader to load it, setting a pending flag. The loader's broadcast arrives through
 * the command stream subscribed in Awake, and only a controller with a pending request takes the
 * instance. The taken model is parented to the placeholder and passed to the subclass hook. It is
 * then scaled, positioned, stripped of running particle systems and given holographic materials,
 * in that order.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using UI.Screens.PsiCapsule;
using UnityEngine;
using Yarx;
using Object = UnityEngine.Object;

namespace UI
{
	public abstract class AbstractHolographicModelController : MonoBehaviour
	{
		private const float DEFAULT_SCALE = 1.0f;

		[SerializeField] private Material _holographicMaterial;
		[SerializeField] private GameObject _activeModelPlaceholder;
		[SerializeField] private GameObject _defaultModel;

		private string _prefabPath;
		private IDisposable _subscription;
		private bool _isLoadPending;

		protected abstract ScreenType GetScreenType();

		protected abstract void OnInstanceCreated(GameObject model, string path);

		private void Awake()
		{
			_subscription = CommandsStreams.Main.Subscribe<GameObject>(
				"BackgroundModelLoader.ModelInstanceCreated", OnInstanceCreated);
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscription);
		}

		protected void ShowDefaultModel()
		{
			_defaultModel.SetActive(true);
			_activeModelPlaceholder.SetActive(false);
		}

		protected void ShowModel(string prefabPath)
		{
			_defaultModel.SetActive(false);
			_activeModelPlaceholder.SetActive(true);

			// Asking again for the path already recorded only re-shows the placeholder; no new
			// load starts, even if the first load is still pending.
			if (_prefabPath == prefabPath)
			{
				return;
			}

			Load(prefabPath);
		}

		private void Load(string prefabPath)
		{
			_prefabPath = prefabPath;
			_isLoadPending = true;
			BackgroundModelLoader.LoadAsync(_prefabPath);
		}

		/// <summary>
		/// The loader broadcasts to every controller; only one that has asked for a model handles
		/// it.
		/// </summary>
		private void OnInstanceCreated(GameObject model)
		{
			if (!_isLoadPending)
			{
				return;
			}
			_isLoadPending = false;

			// Passing false for worldPositionStays keeps the prefab's local transform relative to
			// the placeholder.
			model.transform.SetParent(_activeModelPlaceholder.transform, false);
			var positionHolder = model.GetComponent<HolographicModelPositionHolder>();

			if (positionHolder != null)
			{
				positionHolder.PrefabPath = _prefabPath;
			}

			OnInstanceCreated(model, _prefabPath);
			OnModelLoaded(model);
		}

		private void OnModelLoaded(GameObject loadedModel)
		{
			ScaleModel(loadedModel.transform);

			UpdateLocalPosition(loadedModel);

			StopAllParticleStstems(loadedModel);

			SetHolographicMaterial(loadedModel);
		}

		public void ScaleModel(Transform modelTransform)
		{
			var positionHolder = modelTransform.GetComponent<HolographicModelPositionHolder>();
			// Auto scaling is used when there is no position holder or when the holder opts into
			// auto scale.
			if (positionHolder != null && !positionHolder.UseAutoScale)
			{
				positionHolder.ApplyScale();
			}
			else
			{
				AutoScaleModel(modelTransform);
			}
		}

		public void AutoScaleModel(Transform modelTransform)
		{
			var renderers = modelTransform.GetComponentsInChildren<Renderer>(true)
				.Where(renderer => renderer.GetComponent<ParticleSystem>() == null && renderer.tag != "FX");
			// First throws when every renderer is filtered out as particle or FX, so a model needs
			// at least one plain renderer.
			var modelBounds = renderers.First().bounds;

			foreach (var renderer in renderers)
			{
				modelBounds.Encapsulate(renderer.bounds);
			}

			var predefinedBounds = GetComponent<BoxCollider>().bounds;
			// Fits the model uniformly into the BoxCollider: a collider of 2×4×2 and a model of
			// 1×1×4 give min(2, 4, 0.5) = 0.5, so the longest axis fits.
			var scale = Mathf.Min(
				predefinedBounds.size.x / modelBounds.size.x,
				predefinedBounds.size.y / modelBounds.size.y,
				predefinedBounds.size.z / modelBounds.size.z);
			ScaleModel(modelTransform, scale);
		}

		private void ScaleModel(Transform modelTransform, float scale)
		{
			// The factor multiplies the current local scale, and a near-zero factor is replaced by
			// 1 so the model never collapses.
			var resultScale = Mathf.Approximately(scale, 0) ? DEFAULT_SCALE : scale;
			modelTransform.localScale = resultScale * modelTransform.localScale;
		}

		private void UpdateLocalPosition(GameObject loadedModel)
		{
			var positionHolder = loadedModel.GetComponent<HolographicModelPositionHolder>();
			if (positionHolder != null)
			{
				positionHolder.ApplyPosition();
			}
		}

		private void StopAllParticleStstems(GameObject loadedModel)
		{
			var particleSystems = loadedModel.GetComponentsInChildren<ParticleSystem>(true);
			foreach (var prtSys in particleSystems)
			{
				prtSys.Stop();
				prtSys.gameObject.SetActive(false);
			}
		}

		private void SetHolographicMaterial(GameObject loadedModel)
		{
			var renderers = loadedModel.GetComponentsInChildren<Renderer>()
				.Where(renderer => renderer.GetComponent<ParticleSystem>() == null);
			foreach (var r in renderers)
			{
				// Renderer.materials returns a copied array, so the edited array must be written
				// back below.
				var materials = r.materials;
				for (int i = 0, length = materials.Length; i < length; i++)
				{
					if (!materials[i].HasProperty("_AlbedoMap"))
					{
						continue;
					}

					var hologrMaterialTexture = materials[i].GetTexture("_AlbedoMap");
					// Only materials with an _AlbedoMap are swapped, each for a new instance of
					// the holographic material carrying the same albedo texture.
					materials[i] = Object.Instantiate(_holographicMaterial);
					materials[i].SetTexture("_AlbedoMap", hologrMaterialTexture);
				}

				r.materials = materials;
			}
		}
	}
}
