/*
 * Gives an object its own AudioSource from a template: the template itself if it already sits on
 * that object, otherwise a clone parented at the object's origin, activated and passed to
 * BattleManager.FixAudioSources. On the server, or with a null template, the result is null.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class SoundHelper
{
    public static void InstantiateTo(this AudioSource source, out AudioSource destination, GameObject parent)
    {
        destination = null;
        if (NetworkServer.active)
            return;
        if (source != null && source.gameObject == parent)
        {
            destination = source;
        }
        else if (source != null)
        {

            destination = Object.Instantiate(source);
            destination.gameObject.transform.parent = parent.transform;
            destination.gameObject.transform.localPosition = Vector3.zero;
            destination.gameObject.SetActive(true);
            BattleManager.FixAudioSources(destination.gameObject);
        }
    }

}
