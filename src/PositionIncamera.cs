/*
 * Moves this object to a viewport-relative point of a camera, using the portrait or landscape
 * normalized position depending on the camera's aspect. It can keep the current x or y.
 * Repositioning runs once after posDelay when auto positioning is on, or whenever RepositionNow is
 * called.
 */
using UnityEngine;

public class PositionIncamera : MonoBehaviour {

	[HeaderAttribute("Position options")]
	public Camera cameraToPos;
	public Vector2 normPosInLanscape;
	public Vector2 normPosInPortrait;
	public bool lockX;
	public bool lockY;

	[HeaderAttribute("Auto position delay")]
	public bool useAutoPos;
	public float posDelay;

	Camera _camera;

	void Awake () {
		if (cameraToPos == null) {
			_camera = Camera.main;
		} else {
			_camera = cameraToPos;
		}
	}

	void Start () {
		if (useAutoPos) {
			Invoke ("RepositionNow", posDelay);
		}
		
	}
	
	void Update () {
		
	}

	public void RepositionNow(){
		if (!this.enabled) {
			return;
		}
		if (cameraToPos == null) {
			_camera = Camera.main;
		} else {
			_camera = cameraToPos;
		}
		Vector3 pos;

		// An aspect of 1 or below (square or taller than wide) counts as portrait.
		if (_camera.aspect <= 1.0f) {
			pos = _camera.ViewportToWorldPoint (normPosInPortrait);
			if (lockX) {
				pos.x = transform.position.x;
			}
			if (lockY) {
				pos.y = transform.position.y;
			}
			// The world z is always set to 0, whatever the camera's depth gives.
			pos.z = 0f;
			this.transform.position = pos;
		} else {
			pos = _camera.ViewportToWorldPoint (normPosInLanscape);
			if (lockX) {
				pos.x = transform.position.x;
			}
			if (lockY) {
				pos.y = transform.position.y;
			}
			pos.z = 0f;
			this.transform.position = pos;
		}
	}
}
