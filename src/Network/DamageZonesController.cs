/*
 * Keeps the sphere and cone damage zones for this game's layer, filled and emptied by events on
 * the server command stream. Events whose layer differs from the game's are ignored.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace Network
{
	public partial class DamageZonesController : IDisposable
	{
		private List<ConeDamageZone> _coneZones;
		private List<DamageZone> _zones;

		public const string EVENT_ADD_DAMAGE_ZONE = "DamageZonesController.addDamageZone";
		public const string EVENT_ADD_CONE_ZONE = "DamageZonesController.addConeZone";
		public const string EVENT_REMOVE_DAMAGE_ZONE = "DamageZonesController.removeDamageZone";
		protected CompositeDisposable _subscriptions;
		private Game _game;

		public DamageZonesController(Game game)
		{
			_zones = new List<DamageZone>();
			_coneZones = new List<ConeDamageZone>();
			_game = game;

			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Server.Subscribe<int, float, Vector3, GameObject>(EVENT_ADD_DAMAGE_ZONE, AddDamageZone),
				CommandsStreams.Server.Subscribe<Vector3, Vector3, Vector2, GameObject>(EVENT_ADD_CONE_ZONE, AddConeZone),
				CommandsStreams.Server.Subscribe<int, GameObject>(EVENT_REMOVE_DAMAGE_ZONE, RemoveDamageZone)
			};
		}

		public void Dispose()
		{
			_zones.Clear();
			_coneZones.Clear();
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		void AddDamageZone(int layer, float radius, Vector3 position, GameObject owner)
		{
			if (layer == _game.Layer)
				_zones.Add(new DamageZone { Owner = owner, Radius = radius, Position = position });
		}

		void AddConeZone(Vector3 origin, Vector3 target, Vector2 context, GameObject owner)
		{
			// The cone's layer comes from its owner object, not from an argument. context.x
			// becomes Angle and context.y becomes Additional.
			if (owner.layer == _game.Layer)
				_coneZones.Add(new ConeDamageZone { Owner = owner, Origin = origin, Target = target, Angle = context.x, Additional = context.y });
		}

		void RemoveDamageZone(int layer, GameObject owner)
		{
			if (layer == _game.Layer)
			{
				// Zones have no id, so every zone of both kinds with this owner is removed
				// together.
				_zones.RemoveAll(item => item.Owner == owner);
				_coneZones.RemoveAll(item => item.Owner == owner);
			}
		}
	}
}
