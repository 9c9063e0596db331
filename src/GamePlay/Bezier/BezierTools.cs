/*
 * Builds cubic Bézier splines through scene objects, rebuilds their end curves, and snaps them
 * onto geometry below. CreateSpline writes each object's position as an anchor every third control
 * point with handles from GetNeighbor, balances unoriented interior anchors with AlignPoint, calls
 * Double smoothing times, then runs Align with a mesh or physics raycaster. RecalculateStartSpline
 * and RecalculateEndSpline cut a spline with RemovePartOfSpline and fit one new curve toward a map
 * point with SetupNewSpline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tools;
using UnityEngine;

namespace GamePlay.Bezier
{
	public static class BezierTools
	{
		public const string SPLINES_ROOT_TAG = "SplinesRootTag";

		/// <summary>
		/// Quadratic Bernstein form with t clamped to [0, 1]; at t = 0.5 the weights are 0.25, 0.5
		/// and 0.25.
		/// </summary>
		public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
		{
			t = Mathf.Clamp01(t);
			var oneMinusT = 1f - t;
			return oneMinusT * oneMinusT * p0 + 2f * oneMinusT * t * p1 + t * t * p2;
		}

		public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
		{
			return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
		}


		/// <summary>
		/// Cubic Bernstein form; at t = 0.5 the weights are 1/8, 3/8, 3/8 and 1/8.
		/// </summary>
		public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			t = Mathf.Clamp01(t);
			var oneMinusT = 1f - t;
			return oneMinusT * oneMinusT * oneMinusT * p0 +
			       3f * oneMinusT * oneMinusT * t * p1 +
			       3f * oneMinusT * t * t * p2 +
			       t * t * t * p3;
		}

		public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			t = Mathf.Clamp01(t);
			var oneMinusT = 1f - t;
			return
				3f * oneMinusT * oneMinusT * (p1 - p0) +
				6f * oneMinusT * t * (p2 - p1) +
				3f * t * t * (p3 - p2);
		}

		/// <summary>
		/// Gathers the triangle indices and world-space vertices of every MeshFilter under root
		/// that has a shared mesh; a null root gives an empty list, on which PutDownMesh returns
		/// points unchanged.
		/// </summary>
		private static List<MeshInfo> CollectAllVertices(GameObject root)
		{
			var view = new List<MeshInfo>();
			if (root == null)
			{
				return view;
			}

			var meches = root.GetComponentsInChildren<MeshFilter>().ToList();
			meches.ForEach(mesh =>
			{
				var sharedMesh = mesh.sharedMesh;
				if (sharedMesh != null)
				{
					var indicies = new List<int>(sharedMesh.triangles);
					var vertices = new List<Vector3>();
					var matrix = mesh.transform.localToWorldMatrix;
					sharedMesh.vertices.ToList().ForEach(vertex => { vertices.Add(matrix.MultiplyPoint(vertex)); });
					view.Add(new MeshInfo(indicies, vertices));
				}
			});
			return view;
		}

		/// <summary>
		/// Keeps the first CurveCount/2 curves, cuts the rest, and appends one curve from the point
		/// sampled at that fraction to endMapPoint, whose last handle lies along the map point's
		/// back direction. With 6 curves, 3 stay, points 10–18 go, and the new curve starts at the
		/// point sampled at 0.5.
		/// </summary>
		public static BezierSpline RecalculateEndSpline(BezierSpline spline, GameObject endMapPoint, float smoothing, bool orientated = true)
		{
			var oldLengthSpline = spline.CurveCount / 2;
			var portion = oldLengthSpline / (float)spline.CurveCount;
			var portionAfter = portion + 0.001f;
			var portionPositon = spline.GetPoint(portion);
			var portionPositonAfter = spline.GetPoint(portionAfter);
			var portionDirection = portionPositonAfter - portionPositon;
			portionDirection.y = 0;
			var splinesThatNeedRemove = oldLengthSpline * 3;
			var splinesThatNeedFetain = spline.CurveCount - oldLengthSpline;
			RemovePartOfSpline(spline, splinesThatNeedRemove, splinesThatNeedFetain);
			spline.AddCurveAtEnd();
			var startIndex = spline.TargetSpline.Points.Length - 4;
			var finishDirection = endMapPoint.transform.rotation * Vector3.back;
			var finishPosition = endMapPoint.transform.position;
			SetupNewSpline(spline, orientated, startIndex, portionPositon, finishPosition, portionDirection, finishDirection);
			for (var i = 0; i < smoothing; i++)
			{
				spline.Double(splinesThatNeedRemove, -1);
			}

			return spline;
		}

		/// <summary>
		/// Drops CurveCount/2 + 1 curves from the front, then prepends a curve from startMapPoint
		/// to the point sampled at that fraction. With 6 curves, points 1–12 and 4 modes go, and
		/// the new curve ends at the point sampled at 4/6 ≈ 0.667.
		/// </summary>
		public static BezierSpline RecalculateStartSpline(BezierSpline spline, GameObject startMapPoint, float smoothing, bool orientated = true)
		{
			var oldLengthSpline = spline.CurveCount / 2;
			var newLengthSpline = oldLengthSpline + 1;
			var portion = newLengthSpline / (float)spline.CurveCount;
			var portionBefore = portion - 0.001f;
			var portionPositon = spline.GetPoint(portion);
			var portionPositonAfter = spline.GetPoint(portionBefore);
			var portionDirection = portionPositonAfter - portionPositon;
			portionDirection.y = 0;
			var splinesThatNeedFetain = oldLengthSpline + 1;
			RemovePartOfSpline(spline, 0, splinesThatNeedFetain);
			spline.AddCurveAtStart();
			var startIndex = 0;
			// startDirection holds the map point's position and finishPosition its forward vector;
			// they fill SetupNewSpline's start position and start direction.
			var startDirection = startMapPoint.transform.position;
			var finishPosition = startMapPoint.transform.rotation * Vector3.forward;
			SetupNewSpline(spline, orientated, startIndex, startDirection, portionPositon, finishPosition, portionDirection);
			for (var i = 0; i < smoothing; i++)
			{
				spline.Double(0, 4);
			}

			return spline;
		}

		/// <summary>
		/// Removes countRemovedSplines × 3 points after startPointIndex, keeping that anchor, and
		/// shortens Modes by the curve count; the range must exist or RemoveRange throws.
		/// </summary>
		private static void RemovePartOfSpline(BezierSpline spline, int startPointIndex, int countRemovedSplines)
		{
			var lengthForRemove = countRemovedSplines * 3;
			var points = spline.TargetSpline.Points.ToList();
			points.RemoveRange(startPointIndex + 1, lengthForRemove);
			spline.TargetSpline.Points = points.ToArray();
			Array.Resize(ref spline.TargetSpline.Modes, spline.TargetSpline.Modes.Length - countRemovedSplines);
		}

		private static void SetupNewSpline(BezierSpline spline, bool orientated, int startIndex, Vector3 startPointPosition, Vector3 endPointPosition, Vector3 startPointDirection, Vector3 endDirection)
		{
			spline.TargetSpline.Points[startIndex] = startPointPosition;
			spline.TargetSpline.Points[startIndex + 3] = endPointPosition;
			var position = GetNeighbor(startPointPosition, startPointDirection, endPointPosition, orientated);
			spline.UpdateControlPoint(startIndex + 1, position);
			position = GetNeighbor(endPointPosition, endDirection.normalized, startPointPosition, orientated);
			spline.UpdateControlPoint(startIndex + 2, position);
		}

		public static BezierSpline CreateSpline(List<GameObject> points,
			float offset, float smoothing, bool allowVerticalTurn,
			GameObject root, bool colliderAlign, bool orientated = true)
		{
			var parent = GetSplineRoot();
			var spline = CreateBezier(parent).GetComponent<BezierSpline>();

			for (var i = 0; i < points.Count - 2; i++)
			{
				spline.AddCurveAtEnd();
			}

			for (var i = 0; i < points.Count; i++)
			{
				var leftNeighbor = i - 1;
				var rightNeighbor = i + 1;

				var pointIndex = i * 3;
				var mapPoint = points[i].GetComponent<MapPoint>();
				// Handles follow the object's rotation only when it has a MapPoint and orientated
				// is set; otherwise GetNeighbor places them a third of the way toward the
				// neighbour.
				var currnetIsOrientated = mapPoint != null && orientated;

				var point = points[i];
				var deltaPosition = point.transform;
				var position = deltaPosition.position;
				spline.UpdateControlPoint(pointIndex, position);
				if (leftNeighbor >= 0)
				{
					position = GetNeighbor(deltaPosition.position, deltaPosition.rotation * Vector3.back, points[leftNeighbor].transform.position, currnetIsOrientated);
					spline.UpdateControlPoint(pointIndex - 1, position);
				}

				if (rightNeighbor < points.Count)
				{
					position = GetNeighbor(deltaPosition.position, deltaPosition.rotation * Vector3.forward, points[rightNeighbor].transform.position, currnetIsOrientated);
					spline.UpdateControlPoint(pointIndex + 1, position);
				}

				if (leftNeighbor >= 0 && rightNeighbor < points.Count)
				{
					if (!currnetIsOrientated)
					{
						AlignPoint(spline, pointIndex);
					}
				}
			}

			for (var i = 0; i < smoothing; i++)
			{
				spline.Double(0, -1);
			}

			Align(root, spline, new Vector3(0, offset, 0), allowVerticalTurn, colliderAlign ? (Func<Vector3, Vector3, List<MeshInfo>, Vector3>)PutDownCollider : PutDownMesh);

			return spline;
		}

		/// <summary>
		/// Snaps every anchor through aligner, plus both handles of each interior anchor, which
		/// AlignPoint then re-balances; every anchor is set to Aligned. The first and last handles
		/// reach aligner only when allowVerticalTurn is set.
		/// </summary>
		public static void Align(GameObject root, BezierSpline spline, Vector3 offset, bool allowVerticalTurn, Func<Vector3, Vector3, List<MeshInfo>, Vector3> aligner)
		{
			var meshView = CollectAllVertices(root);
			for (var i = 0; i < spline.CurveCount + 1; i++)
			{
				var pointIndex = i * 3;
				var position = spline.GetControlPoint(pointIndex);
				spline.SetControlPoint(pointIndex, aligner(position, offset, meshView));
				if (i > 0 && i < spline.CurveCount)
				{
					spline.SetControlPoint(pointIndex - 1, aligner(spline.GetControlPoint(pointIndex - 1), offset, meshView));
					spline.SetControlPoint(pointIndex + 1, aligner(spline.GetControlPoint(pointIndex + 1), offset, meshView));
					AlignPoint(spline, pointIndex);
				}

				spline.SetControlPointMode(pointIndex, BezierControlPointMode.Aligned);
			}

			if (allowVerticalTurn)
			{
				spline.SetControlPoint(1, aligner(spline.GetControlPoint(1), offset, meshView));
				spline.SetControlPoint(spline.ControlPointCount - 2, aligner(spline.GetControlPoint(spline.ControlPointCount - 2), offset, meshView));
			}
		}

		/// <summary>
		/// Casts down from pointPosition + shift against each mesh, keeps the nearest hit and
		/// replaces only y: a point at y = 5 with shift 10 over surfaces at 2 and 0 gets y = 2.
		/// With no hit the point is unchanged.
		/// </summary>
		public static Vector3 PutDownMesh(Vector3 pointPosition, Vector3 shift, List<MeshInfo> list)
		{
			var result = pointPosition;
			var currentMinimal = -1f;
			var position = pointPosition + shift;
			foreach (var meshInfo in list)
			{
				var intersect = MeshIntersect.RayIntersectMesh(new Ray(position, Vector3.down), meshInfo);
				if (intersect.Intersected)
				{
					if (currentMinimal < 0 || currentMinimal > Vector3.Distance(position, intersect.Point))
					{
						result.y = intersect.Point.y;
						currentMinimal = Vector3.Distance(position, result);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the whole first physics hit, so x and z can change too; with no collider below,
		/// the point comes back unchanged.
		/// </summary>
		public static Vector3 PutDownCollider(Vector3 pointPosition, Vector3 shift, List<MeshInfo> list = null)
		{
			RaycastHit hit;
			if (Physics.Raycast(new Ray(pointPosition + shift, Vector3.down), out hit))
			{
				return hit.point;
			}

			return pointPosition;
		}

		/// <summary>
		/// Makes the two handles collinear through the anchor, pointing opposite ways and keeping
		/// their length ratio. Around an anchor at the origin, handles (-2, 0, 0) and (0, 1, 0)
		/// become (-1, -1, 0) and (0.5, 0.5, 0). Handles already pointing the same way collapse
		/// onto the anchor.
		/// </summary>
		private static void AlignPoint(BezierSpline spline, int index)
		{
			var point = spline.GetControlPoint(index);
			var left = spline.GetControlPoint(index - 1);
			var right = spline.GetControlPoint(index + 1);

			var distanceLeft = Vector3.Distance(point, left);
			var distanceRight = Vector3.Distance(point, right);

			var newLeftPosition = point + (point - left).normalized * distanceRight;
			var newRightPosition = point + (point - right).normalized * distanceLeft;

			spline.UpdateControlPoint(index - 1, Vector3.Lerp(left, newRightPosition, 0.5f));
			spline.UpdateControlPoint(index + 1, Vector3.Lerp(right, newLeftPosition, 0.5f));
		}


		public static GameObject GetSplineRoot()
		{
			var root = GameObject.FindGameObjectWithTag(SPLINES_ROOT_TAG);
			if (root == null)
			{
				root = new GameObject("Splines Root");
				root.tag = SPLINES_ROOT_TAG;
			}

			return root;
		}

		private static Vector3 GetNeighbor(Vector3 point, Vector3 direction, Vector3 neighbor, bool orientated)
		{
			// For a point at the origin and a neighbour at (3, 4, 0), the oriented handle is 1
			// unit along direction, using horizontal distance only, while the plain one is (1,
			// 1.33, 0).
			return orientated ? GetNeighbor(point, direction, neighbor) : Vector3.Lerp(point, neighbor, 1 / 3f);
		}

		private static Vector3 GetNeighbor(Vector3 point, Vector3 direction, Vector3 neighbor)
		{
			var startPosition = point;
			var endPosition = neighbor;
			startPosition.y = 0;
			endPosition.y = 0;
			var distance = 0.33333334f * Vector3.Distance(startPosition, endPosition);
			return point + direction.normalized * distance;
		}

		public static GameObject CreateBezier(GameObject parent)
		{
			var spline = new GameObject("Spline");
			var setup = spline.AddComponent<BezierSpline>();
			// SetParent with false keeps the identity local pose, so the new spline sits at the
			// root's world pose.
			setup.GetMath().transform = setup.transform;
			spline.transform.SetParent(parent.transform, false);
			return spline;
		}
	}
}
