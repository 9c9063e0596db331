// The engine's part of the headless fight server (-server): the scene objects its games read beside the Server, as
// blank placeholders.
using GamePlay;
using GamePlay.Bezier;
using UnityEngine;

namespace Example
{
    public static class ServerObjects
    {
        public static void Create()
        {
            // The players' circle: players stand on it facing its anchor, the blue side's runout splines at its ends.
            var movement = new GameObject("PlayerMovementManager").AddComponent<PlayerMovementManager>();
            StartObjects.Set(movement, "_anchor", new GameObject("Anchor").transform);
            var target = new GameObject("Target").transform;
            target.position = new Vector3(0f, 0f, -10f);
            StartObjects.Set(movement, "_target", target);
            StartObjects.Set(movement, "_angleRange", 30f);
            foreach (string side in new[] { "_leftSpline", "_rightSpline" })
            {
                var splines = new RunoutSplines();
                StartObjects.Set(splines, "_playerSpline", new GameObject("PlayerSpline").AddComponent<BezierSpline>());
                StartObjects.Set(splines, "_allySpline", new GameObject("AllySpline").AddComponent<BezierSpline>());
                StartObjects.Set(movement, side, splines);
            }
        }
    }
}
