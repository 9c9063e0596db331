/*
 * Previews, in edit mode and in play mode, where the top-down camera would sit for a slider value
 * from -1 to 1. It does this by posing the manager's pivot, copying its camera holder's pose onto
 * a separate helper camera, and then putting the pivot back. Start finds the manager under the
 * first TopDownCameraManagerContainer. OnGUI draws the slider and calls UpdateCameraPosition on
 * every GUI pass, and ShowCenter previews the value 0. Nothing moves until a PlayerMovementManager
 * exists in the scene.
 */
using GamePlay;
using UnityEngine;

[ExecuteInEditMode]
public class CameraHelper : MonoBehaviour
{
    public GameObject InputManager;

	[SerializeField]
	private Camera _helperCamera;
	public Camera HelperCamera => _helperCamera;
	[SerializeField, Range(-1, 1)]
	private float _position = 0f;

	private TopDownCameraManager _manager;
	private PlayerMovementManager _movementManager;
	private float _defaultDistance;

	private void Start()
    {
        if (InputManager != null)
        {
            // The input object is active only in play mode, so it stays off while editing.
            InputManager.SetActive(Application.isPlaying);
        }
        

        // FindObjectsOfTypeAll also returns inactive objects; indexing [0] throws when no
        // container exists at all.
        var cameraHolders = (Resources.FindObjectsOfTypeAll(typeof(TopDownCameraManagerContainer))[0]) as TopDownCameraManagerContainer;
		// Passing true lets an inactive manager child be found too.
		_manager = cameraHolders.GetComponentInChildren<TopDownCameraManager>(true);
		_defaultDistance = _manager.transform.localPosition.z;

        _helperCamera.enabled = true;
		UpdateCameraPosition(0f);
	}

	private void OnGUI()
	{
		var padding = 10f;
		var position = new Vector2(padding, padding);
		var labelSize = new Vector2(100f, 20f);
		var sliderSize = new Vector2(200f, 20f);
		GUI.Label(new Rect(position, labelSize), "Position");
		position.x += labelSize.x + padding;
		position.y += padding / 2f;
		_position = GUI.HorizontalSlider(new Rect(position, sliderSize), _position, -1f, 1f);
		UpdateCameraPosition(_position);
	}
	public void ShowCenter()
	{
		UpdateCameraPosition(0f);
	}

	public void UpdateCameraPosition(float position)
	{
		// The lookup is lazy and is retried on every call while no movement manager is found.
		if (_movementManager == null)
		{
			_movementManager = FindObjectOfType<PlayerMovementManager>();
		}

		if (_movementManager == null)
		{
			return;
		}

		// The pivot's rotation is cleared first, so the move to the anchor and the distance read
		// below happen in its unrotated frame.
		var childrenLocalRotation = _manager.transform.localRotation;
		_manager.transform.localRotation = Quaternion.identity;

		var childrenLocalPosition = _manager.transform.localPosition;
		var originalPos = _manager.CameraHolder.transform.position;
		// The pivot jumps to the player's anchor while the holder's world position is put back,
		// and the pivot's new local z then becomes the base distance.
		_manager.transform.position = _movementManager.GetAnchorPosition();
		_manager.CameraHolder.transform.position = originalPos;
		_defaultDistance = _manager.transform.localPosition.z;

		// Example: position -0.5 gives normalized 0.25, so yaw is RightBound + 0.25 * (LeftBound -
		// RightBound) and distance is base + 0.5 * Distance. Positions -1 and +1 reach the bounds
		// with the full extra Distance, and 0 gives the midpoint yaw at the base distance.
		var normalizedPosition = (position + 1f) * 0.5f;
		var newRotation = Quaternion.Euler(0f, Mathf.Lerp(_manager.RightBound, _manager.LeftBound, normalizedPosition), 0f);
		var newDistance = Mathf.Lerp(_defaultDistance, _defaultDistance + _manager.Distance, Mathf.Abs(position));

		_manager.transform.localRotation = newRotation;
		_manager.transform.localPosition = Assets.Scripts.Common.Utils.ChangeZ(_manager.transform.localPosition, newDistance);

		_helperCamera.transform.position = _manager.CameraHolder.transform.position;
		_helperCamera.transform.rotation = _manager.CameraHolder.transform.rotation;

		// Restores the pivot and holder so only the helper camera keeps the previewed pose; the
		// holder is put back while the pivot is unrotated, as its position was read then.
		_manager.transform.localRotation = Quaternion.identity;
		_manager.transform.localPosition = childrenLocalPosition;
		_manager.CameraHolder.transform.position = originalPos;
		_manager.transform.localRotation = childrenLocalRotation;
	}
}
