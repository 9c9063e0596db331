/*
 * Holds only two command names, for adding and removing materials; the component itself has no
 * behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SendMaterialsToLight : MonoBehaviour
{
    public const string EVENT_ADD_MATERIALS = "SendMaterialsToLight.addMaterials";
    public const string EVENT_REMOVE_MATERIALS = "SendMaterialsToLight.removeMaterials";
    
}
