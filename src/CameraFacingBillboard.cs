/*
 * Turns the object each frame to face the same way as a camera, optionally shifting it along the
 * camera's view axis. The camera is picked on enable, and the rest position is stored once in
 * Awake, before any shift.
 */
using UnityEngine;
using UnityEngine.Serialization;

public partial class CameraFacingBillboard : MonoBehaviour
{
    [FormerlySerializedAs("m_Camera")]
    [SerializeField]
    private Camera _camera;

    [SerializeField]
    private bool _useCameraAssigner;

    [SerializeField]
    private float _offset;

    private Vector3 _localPosition;

    private void Awake()
    {
        _localPosition = transform.localPosition;
    }

    private void OnEnable()
    {
        Common.CameraAssigner cameraAssigner = GetComponentInParent<Common.CameraAssigner>();
        _camera = (_useCameraAssigner && cameraAssigner != null) ? cameraAssigner.GetCamera() : Camera.main;
    }

    private void Update()
    {
        if (_camera == null)
        {
            return;
        }

        Vector3 cameraForwardVector = _camera.transform.rotation * Vector3.forward;
        Vector3 lookatPoint = transform.position + cameraForwardVector;
        Vector3 upVector = _camera.transform.rotation * Vector3.up;
        transform.LookAt(lookatPoint, upVector);

        if (Mathf.Abs(_offset) > Mathf.Epsilon) // apply and only move the particle system
        {
            Vector3 worldPositionStatic = (transform.parent != null) ? transform.parent.TransformPoint(_localPosition) : _localPosition;
            // With _offset 0.5 the object sits half a unit toward the camera from its rest point,
            // rebuilt from the parent each frame.
            transform.position = worldPositionStatic - (cameraForwardVector * _offset);
        }
    }
}
