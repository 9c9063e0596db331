/*
 * Finds which players or destructibles an area or ray effect reaches. Players are first narrowed
 * to the living ones other than the owner, and any whose unit is missing, has no HpBarBone or is
 * not alive are skipped. The sphere test uses the unit's transform position, while the ray test
 * uses the HpBarBone position. Destructibles are not filtered and are tested at their transform
 * position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Network.Client.PsiPower
{
	public static class PlayerSensor
	{
		public static List<Player> GetAffectedInRadius(Vector3 center, float radius, Player owner, List<Player> players)
		{
			List<Player> targets = new List<Player>();
			List<Player> supportedPlayers = players.FindAll(player => player.Alive && player.Id != owner.Id);
			foreach (Player supportedPlayer in supportedPlayers)
			{
				if (supportedPlayer == owner)
				{
					continue;
				}

				Unit unit = supportedPlayer.CurrentUnit;
				if(unit == null || unit.HpBarBone == null || !unit.IsAlive)
				{
					continue;
				}

				// The comparison is strict, so a unit exactly at the radius distance is left out.
				if (Vector3.Distance(supportedPlayer.CurrentUnit.transform.position, center) < radius)
				{
					targets.Add(supportedPlayer);
				}
			}

			return targets;
		}

		public static List<Player> GetAffectedByRay(Ray ray, float radius, Player owner, List<Player> players)
		{
			List<Player> targets = new List<Player>();

			// Squared radius is compared with squared distances, which avoids a square root per
			// target.
			float sqrRadius = radius * radius;
			Vector3 rayDirectionNormalized = ray.direction.normalized;
			List<Player> supportedPlayers = players.FindAll(player => player.Alive && player.Id != owner.Id);
			if (supportedPlayers.Count > 0)
			{
				for (int i = 0; i < supportedPlayers.Count; i++)
				{
					Unit unit = supportedPlayers[i].CurrentUnit;
					if (unit == null || unit.HpBarBone == null || !unit.IsAlive)
					{
						continue;
					}

					Vector3 unitHpBarBone = unit.HpBarBone.position;
					if (IsIntersectedWithRay(ray, unitHpBarBone, rayDirectionNormalized, sqrRadius))
					{
						targets.Add(supportedPlayers[i]);
					}
				}
			}

			return targets;
		}

		public static List<Destructable> GetAffectedByRay(Ray ray, float radius, Player owner, List<Destructable> destructables)
		{
			List<Destructable> targets = new List<Destructable>();

			float sqrRadius = radius * radius;
			Vector3 rayDirectionNormalized = ray.direction.normalized;

			for (int i = 0; i < destructables.Count; i++)
			{
				Destructable destructable = destructables[i];
				if (IsIntersectedWithRay(ray, destructable.transform.position, rayDirectionNormalized, sqrRadius))
				{
					targets.Add(destructable);
				}
			}

			return targets;
		}

		/// <summary>
		/// Builds a Ray from the origin and direction, then applies the same test that the ray
		/// searches use.
		/// </summary>
		public static bool IsIntersectedWithRay(Vector3 rayOrigin, Vector3 position, Vector3 rayDirection, float sqrRadius)
		{
			return IsIntersectedWithRay(new Ray(rayOrigin, rayDirection), position, rayDirection.normalized, sqrRadius);
		}

		/// <summary>
		/// Projects the position onto the ray's line and compares the squared distance to that
		/// closest point with radius squared. The projection is clamped at the origin, so points behind
		/// the origin count only when within radius of the origin itself.
		/// </summary>
		private static bool IsIntersectedWithRay(Ray ray, Vector3 position, Vector3 rayDirectionNormalized, float sqrRadius)
		{
			Vector3 center = position;
			Vector3 center_or = center - ray.origin;

			// For example, with a ray from the origin along +X and radius 3, the point (5,2,0)
			// gives a=5 and closest point (5,0,0) at squared distance 4, which is under 9, so it
			// is hit. The point (-4,0,0) clamps to a=0 at squared distance 16, so it is missed.
			float a = Mathf.Max(0f, Vector3.Dot(rayDirectionNormalized, center_or));
			Vector3 center_p = ray.origin + a * rayDirectionNormalized;

			if (sqrRadius > (center_p - center).sqrMagnitude)
			{
				return true;
			}

			return false;
		}
	}
}
