/*
 * Handles a named animation event by publishing a callback on "exploder.GetExploders"; each
 * Exploder it receives whose Check accepts the name explodes.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace GamePlay.CutScenes
{
public class CutSceneEventBroadcaster : MonoBehaviour
{
    [UsedImplicitly]
    private void ExploderEvent(string eventName)
    {
        CommandsStreams.Main.OnNext<System.Action<Exploder>>("exploder.GetExploders",
            exploder =>
            {
                if (exploder.Check(eventName))
                {
                    exploder.Explode();
                }
            });
    }
}
}
