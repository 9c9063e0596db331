/*
 * Picks a random resurrection angle from the covers of one player group, preferring covers that
 * still stand. When the game start event arrives for its layer, it fills both lists from
 * Cover.GetAllCovers. Events for destroyed parts shrink the alive list, and destruction of
 * damaging objects drops the covers inside the damage radius from both lists. The constructor
 * subscribes to the server command streams, and Dispose releases those subscriptions.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Yarx;

using GamePlay;

using Assets.Scripts.Common;

namespace Network.Client
{
	public class ResurrectionAngleProvider : IDisposable
	{
		private readonly List<Cover> _allCovers = new List<Cover>();
		private readonly List<Cover> _aliveCovers = new List<Cover>();

		private readonly Groups _playerGroup;
		private readonly int _gameLayer;

		private CompositeDisposable _subscriptions;

		public ResurrectionAngleProvider(int gameLayer, Groups playerGroup)
		{
			_gameLayer = gameLayer;
			_playerGroup = playerGroup;

			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Server.Subscribe<DestructablePart>("DestructablePart.OnDestroy", OnDestructPart),
				CommandsStreams.Server.Subscribe<string, Destructable>("Destructable.Destroyed", OnDestructableDestroy),
				CommandsStreams.Server.Subscribe<Game>("Game.onGameStarted", OnGameStarted),
			};
		}

		/// <summary>
		/// Drops covers tied to the destroyed part from the alive list only, so they stay available
		/// as a fallback in GetAngle; the --i keeps the index on the element that shifted into the
		/// removed slot.
		/// </summary>
		void OnDestructPart(DestructablePart destructable)
		{
			for (int i = 0; i < _aliveCovers.Count; ++i)
			{
				var cover = _aliveCovers[i];
				if (cover.DestructiblePart == destructable)
				{
					_aliveCovers.Remove(cover);
					--i;
				}
			}

			var destructablePart = destructable.GetComponentInParent<Destructable>();
			// When the parent Destructable deals periodic damage and all its parts are gone,
			// covers inside its radius leave both lists.
			if (destructablePart != null 
				&& destructablePart.Damage > 0
				&& destructablePart.DamageTotalSeconds >= 0
				&& destructablePart.DamagePeriodInSeconds > 0
				&& destructablePart.IsAllPartsDestructed)
			{
				for (int i = 0; i < _allCovers.Count; ++i)
				{
					var cover = _allCovers[i];
					if (RemoveCoverIfIsUnderDamageZone(destructablePart, cover))
					{
						--i;
					}
				}
			}
		}

		void OnGameStarted(Game game)
		{
			if (game.Layer == _gameLayer)
			{
				_allCovers.AddRange(Cover.GetAllCovers(_playerGroup));
				_aliveCovers.AddRange(_allCovers);
			}
		}

		/// <summary>
		/// Falls back to any remaining cover when no alive cover is left.
		/// </summary>
		public float GetAngle()
		{
			if (_aliveCovers.Count > 0)
			{
				return Utils.GetRandom<Cover>(_aliveCovers).GetAngle(0);
			}

			return Utils.GetRandom<Cover>(_allCovers).GetAngle(0);
		}
		
		void OnDestructableDestroy(string killer, Destructable destructable)
		{
			if (destructable.IsDamaging)
			{
				for (int i = 0; i < _allCovers.Count; ++i)
				{
					var cover = _allCovers[i];
					if (RemoveCoverIfIsUnderDamageZone(destructable, cover))
					{
						--i;
					}
				}
			}
		}

		/// <summary>
		/// Measures distance from the cover's destructible part to the destructable's position. For
		/// example, with radius 5, distance 4 removes the cover and distance 6 keeps it. Returns
		/// true only when the cover was in _allCovers, which callers use to step their index back.
		/// </summary>
		bool RemoveCoverIfIsUnderDamageZone(Destructable destructable, Cover cover)
		{
			var coverPos = cover.DestructiblePart.transform.position;
			var destructablePos = destructable.transform.position;
			var currentDistance = Vector3.Distance(coverPos, destructablePos);

			var isUnderDamage = (currentDistance <= destructable.Radius);
			if (isUnderDamage)
			{
				_aliveCovers.Remove(cover);
				return _allCovers.Remove(cover);
			}

			return false;
		}

		public void Dispose()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}
	}
}
