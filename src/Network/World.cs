/*
 * Holds a scene's map points and destructible objects and routes grenade hits to them. The
 * constructor keeps the given point list as is, copies the destructible array into a list, starts
 * an empty LogicPathes list, and computes the world centre from the points. ApplyGrenadeExplosion
 * passes each hit to the destructibles that accept grenade damage, and GetDestructables looks them
 * up by id.
 */
using System.Collections.Generic;
using System.Linq;
using GamePlay;
using GamePlay.Sync;
using UnityEngine;

namespace Network
{
    public class World
    {
        public World(List<MapPoint> points, Destructable[] destructibles)
        { 
            MapPoints = points;

            Destructibles = destructibles.ToList();

            LogicPathes = new List<string>();

            // WorldCenter.Calculate runs only when at least one point is given; it gets a copy of
            // the list, not MapPoints itself.
            if (points.Count > 0)
            {
                WorldCenter.Calculate(points.ToList());
            }            
        }

        public string SceneName { get; set; }

        public List<string> LogicPathes { get; set; }

        public List<MapPoint> MapPoints { get; private set; }

        public List<Destructable> Destructibles { get; private set; }

        public void ApplyGrenadeExplosion(GrenadeHit hit, Game game)
        {
            // Walking from the end means that if a destructible removes itself from the list while
            // taking damage, the items not yet visited keep their indices.
            for (int i = Destructibles.Count - 1; i >= 0; i--)
            {
                Destructable destructable = Destructibles[i];

                if (destructable.IsReceiveGrenadeDamage)
                    destructable.ApplyDamageAtPositionAndRadius(hit.Position, game, hit);
            }
        }

        /// <summary>
        /// Runs lazily and yields every destructible with a matching id, so there can be several or
        /// none; changing Destructibles while the result is being enumerated makes List throw.
        /// </summary>
        public IEnumerable<Destructable> GetDestructables(int id)
        {
            foreach (var destructible in Destructibles)
            {
                if (destructible.Id == id)
                {
                    yield return destructible;
                }
            }
        }
    }
}
