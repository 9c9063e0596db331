/*
 * Marks a top-level object with a scene name; GetAllObjects lazily yields this marker from each
 * root GameObject that has one, and inactive roots are skipped because FindObjectsOfType skips
 * them.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Object = UnityEngine.Object;


public class SceneViewRootObject : MonoBehaviour
{
    public string SceneName;

    public static IEnumerable<SceneViewRootObject> GetAllObjects()
    {
        foreach (var rootObject in Object.FindObjectsOfType<GameObject>().Where(x => x.transform.parent == null))
        {
            var sceneViewRootObject = rootObject.GetComponent<SceneViewRootObject>();
            if (sceneViewRootObject != null)
            {
                yield return sceneViewRootObject;
            }
        }
    }
}
