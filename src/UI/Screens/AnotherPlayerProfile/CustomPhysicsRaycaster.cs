/*
 * Event-system raycaster that casts physics rays built from the camera's frustum corners and keeps
 * only hits usable for clicking or dragging. GetRay blends the four far-plane corner vectors by
 * bilinear weights from the pointer's screen fraction. RaycastCore gathers hits with RaycastAll or
 * a reused fixed-size buffer, sorts them by distance and appends results. Raycast then strips this
 * module's new results unless the object carries the click tag, is active and handles click or
 * drag. While enabled, the camera's depth is raised to infinity; the old depth is restored on
 * disable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace UI.Screens.AnotherPlayerProfile
{
	public partial class CustomPhysicsRaycaster : BaseRaycaster
	{
		[FormerlySerializedAs("m_EventMask")]
		[SerializeField]
		LayerMask _eventMask = (LayerMask)(-1);
		[FormerlySerializedAs("m_MaxRayIntersections")]
		[SerializeField]
		int _maxRayIntersections;
		[SerializeField]
		bool _showGizmos = true;
		[SerializeField]
		string _clickTag;

		float _cachedCameraDepth;
		/// <summary>
		/// Pointer positions outside this rectangle, in pixels from the bottom-left, produce no
		/// hits.
		/// </summary>
		Rect _viewportRect = new Rect(0, 0, Screen.width, Screen.height);
		readonly float[] _cameraFrustumVectorsWeights;
		Camera _eventCamera;
		int _lastMaxRayIntersections;
		RaycastHit[] _raycastHits;

		public CustomPhysicsRaycaster()
		{
			_cameraFrustumCorners = new Vector3[4];
			_cameraFrustumVectorsWeights = new float[4];
		}

		public override int sortOrderPriority { get { return int.MaxValue; } }

		public override Camera eventCamera
		{
			get
			{
				if (_eventCamera == null)
				{
					_eventCamera = GetComponent<Camera>();
				}
				// Falls back to the main camera when this object has no Camera component.
				return _eventCamera ?? Camera.main;
			}
		}

		int FinalEventMask { get { return -1; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			_cachedCameraDepth = eventCamera.depth;
			// Infinite depth makes this camera render after cameras with finite depth; the cached
			// value lets OnDisable put the old depth back.
			eventCamera.depth = float.PositiveInfinity;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			eventCamera.depth = _cachedCameraDepth;
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var count = resultAppendList.Count;

			RaycastCore(eventData, resultAppendList);

			// Walks backwards down to the first index this call added, so RemoveAt does not shift
			// entries still to be checked, and results from other raycasters are left alone.
			for (int i = resultAppendList.Count - 1; i >= count; --i)
			{
				var result = resultAppendList[i];
				if (result.module != this)
					continue;
				// A result survives only if its object has the click tag, is itself active and has
				// a click or drag handler. All other hits from this module are dropped.
				if (result.gameObject.tag == _clickTag && result.gameObject.activeSelf)
				{
					if (ExecuteEvents.CanHandleEvent<IPointerClickHandler>(result.gameObject))
					{
						continue;
					}
					else if (ExecuteEvents.CanHandleEvent<IDragHandler>(result.gameObject))
					{
						continue;
					}
				}

				resultAppendList.RemoveAt(i);
			}
		}

		void RaycastCore(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			if (eventCamera == null || !CheckBounds(eventData.position))
			{
				return;
			}
			Ray ray;
			float distanceToClipPlane;
			ComputeRayAndDistance(eventData, out ray, out distanceToClipPlane);

			int hitCount;
			// Zero means no limit, and RaycastAll allocates a new array on each call. A positive
			// value reuses a buffer of that size, reallocated only when the setting changes, and
			// hits beyond that size are lost.
			if (_maxRayIntersections == 0)
			{
				_raycastHits = Physics.RaycastAll(ray, distanceToClipPlane, FinalEventMask);
				hitCount = _raycastHits.Length;
			}
			else
			{
				if (_lastMaxRayIntersections != _maxRayIntersections)
				{
					_raycastHits = new RaycastHit[_maxRayIntersections];
					_lastMaxRayIntersections = _maxRayIntersections;
				}
				hitCount = Physics.RaycastNonAlloc(ray, _raycastHits, distanceToClipPlane, FinalEventMask);
			}

			if (hitCount > 1)
			{
				// This sorts only the first hitCount slots, which hold the hits from this cast.
				Array.Sort(_raycastHits, 0, hitCount, Comparer<RaycastHit>.Create((r1, r2) => r1.distance.CompareTo(r2.distance)));
			}

			if (hitCount == 0)
			{
				return;
			}

			for (int i = 0; i < hitCount; i++)
			{
				var result = new RaycastResult
				{
					gameObject = _raycastHits[i].collider.gameObject,
					module = this,
					distance = _raycastHits[i].distance,
					worldPosition = _raycastHits[i].point,
					worldNormal = _raycastHits[i].normal,
					screenPosition = eventData.position,
					index = resultAppendList.Count,
					sortingLayer = 0,
					sortingOrder = 0
				};
				resultAppendList.Add(result);
			}
		}

		void ComputeRayAndDistance(PointerEventData eventData, out Ray ray, out float distanceToClipPlane)
		{
			ray = GetRay(eventData);
			var dZ = ray.direction.z;
			// Far minus near clip distance, divided by the ray's normalized z component. With near
			// 0.3, far 100.3 and dZ 0.5, this gives 200. A z near zero makes the distance
			// infinite.
			distanceToClipPlane = Mathf.Approximately(0f, dZ) ? float.PositiveInfinity : Mathf.Abs((eventCamera.farClipPlane - eventCamera.nearClipPlane) / dZ);
		}

		Ray GetRay(PointerEventData eventData)
		{
			var cameraFrustumVectorsWeights = GetCameraFrustumVectorsWeights(eventData.position);
			var cameraFrustumVectors = GetCameraFrustumVectors();

			var rayDir = Vector3.zero;
			// The weights sum to 1, so the direction is a bilinear blend of the corner vectors. At
			// the screen centre each weight is 0.25, and the ray points at the middle of the far
			// plane.
			for (var i = 0; i < 4; i++)
			{
				rayDir += cameraFrustumVectorsWeights[i] * cameraFrustumVectors[i];
			}

			DrawRay(transform.position, rayDir, Color.green);

			return new Ray(eventCamera.transform.position, rayDir);
		}

		Vector3[] GetCameraFrustumVectors()
		{
			var cam = eventCamera;
			// Corners are computed for the full viewport at the far clip distance, in camera-local
			// space.
			cam.CalculateFrustumCorners(new Rect(0, 0, 1, 1), cam.farClipPlane, Camera.MonoOrStereoscopicEye.Mono, _cameraFrustumCorners);

			var camLossyScale = eventCamera.transform.lossyScale;
			// Inverse of the camera's world scale. TransformVector applies rotation and scale, and
			// with a uniform scale this multiplication cancels the scale part again.
			camLossyScale = new Vector3(1 / camLossyScale.x, 1 / camLossyScale.y, 1 / camLossyScale.z);

			for (int i = 0; i < 4; i++)
			{
				_cameraFrustumCorners[i] = cam.transform.TransformVector(_cameraFrustumCorners[i]);
				_cameraFrustumCorners[i].Scale(camLossyScale);
				DrawRay(cam.transform.position, _cameraFrustumCorners[i], Color.blue);
			}

			DrawPoly(_cameraFrustumCorners, cam.transform.position, Color.red);

			return _cameraFrustumCorners;
		}

		float[] GetCameraFrustumVectorsWeights(Vector2 position)
		{
			var rx = position.x / Screen.width;
			var ry = position.y / Screen.height;

			// CalculateFrustumCorners orders corners bottom-left, top-left, top-right,
			// bottom-right, matching these four weights.
			_cameraFrustumVectorsWeights[0] = (1 - rx) * (1 - ry);
			_cameraFrustumVectorsWeights[1] = (1 - rx) * ry;
			_cameraFrustumVectorsWeights[2] = rx * ry;
			_cameraFrustumVectorsWeights[3] = rx * (1 - ry);
			return _cameraFrustumVectorsWeights;
		}

		bool CheckBounds(Vector2 point)
		{
			return _viewportRect.Contains(point);
		}

		void DrawRay(Vector3 start, Vector3 dir, Color color)
		{
			if (!_showGizmos)
			{
				return;
			}

			Debug.DrawRay(start, dir, color);
		}

		void DrawPoly(Vector3[] points, Vector3 offset, Color color)
		{
			if (!_showGizmos)
			{
				return;
			}

			for (int i = 0, n = points.Length; i < n; ++i)
			{
				var start = points[i] + offset;
				// The modulo closes the outline by joining the last corner back to the first.
				var end = points[(i + 1) % n] + offset;
				Debug.DrawLine(start, end, color);
			}
		}
	}
}
