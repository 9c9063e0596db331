/*
 * Serializable marker that ties a bone to a radius and tests whether the bone, flattened to 2D by
 * ToTopVector2, lies inside a given triangle using edge sign tests.
 */
using System;
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using UnityEngine.UI;
using ServerData;
using OneLine;

namespace GamePlay
{
	[Serializable]
	public class Pinpoint
	{
		[OneLine.OneLine]
		[OneLine.Weight(3f)]
		public GameObject Bone;

		[OneLine.OneLine]
		[OneLine.Weight(1f)]
		public float Radius = 1f;

		public bool IsCoveredByTriangle(RSG.Tuple<Vector2, Vector2, Vector2> triangle)
		{
			// An unassigned bone is never covered.
			if (Bone == null)
			{
				return false;
			}

			Vector2 bonePosition = Bone.transform.position.ToTopVector2();
			bool result = IsPointInsideTriangle(triangle.Item1.x, triangle.Item1.y, triangle.Item2.x, triangle.Item2.y, triangle.Item3.x, triangle.Item3.y, bonePosition.x, bonePosition.y);
			return result;
		}

		static bool IsPointInsideTriangle(float aAx, float aAy, float aBx, float aBy, float aCx, float aCy, float aPx, float aPy)
		{
			float d1 = Sign(aAx, aAy, aBx, aBy, aPx, aPy);
			float d2 = Sign(aBx, aBy, aCx, aCy, aPx, aPy);
			float d3 = Sign(aCx, aCy, aAx, aAy, aPx, aPy);
			// A point counts as inside when it is on the same side of all three edges, so either
			// winding order works; e.g. triangle (0,0),(1,0),(0,1) with point (0.25,0.25) gives
			// d1=-0.25, d2=-0.5 and d3=-0.25, all negative.
			return d1 >= 0 && d2 >= 0 && d3 >= 0 || d1 < 0 && d2 < 0 && d3 < 0;
		}

		static float Sign(float ax, float ay, float bx, float by, float atx, float aty)
		{
			return atx * (by - ay) + aty * (ax - bx) + ay * bx - ax * by;
		}
	}
}
