/*
 * Hides the decal after Lifetime seconds by publishing a hide event with this decal on the main
 * command stream, then restarting the count.
 */
using UnityEngine;

public class Decal : MonoBehaviour
{
    public const string EVENT_HIDE_DECAL = "Decal.Hide";
    public const string EVENT_SHOW_DECAL = "DecalManager.ShowDecal";

    public float Lifetime;

    private float _timer;
	
    private void Update()
	{
        // A Lifetime near zero or below means the decal never times out.
        if (Lifetime < Mathf.Epsilon)
        {
            return;
        }
        _timer += Time.smoothDeltaTime;
        if (_timer > Lifetime)
        {
            _timer = 0;
            CommandsStreams.Main.OnNext(EVENT_HIDE_DECAL, this);
        }
    }
}
