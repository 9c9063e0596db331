/*
 * Restores the world rotation captured in Awake after each frame's updates, undoing any rotation.
 */
using UnityEngine;
public class ResetRotation : MonoBehaviour {
    private Quaternion origRotation;

    void Awake()
    {
        origRotation = this.transform.rotation;
    }
	void LateUpdate()
    {
        this.transform.rotation = origRotation;
    }
}
