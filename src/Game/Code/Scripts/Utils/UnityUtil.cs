/*
 * Two visibility helpers: HideBehindCamera toggles all child mesh renderers by where the object
 * lies relative to the main camera's view, and HideOnMode shows its renderer only in one game
 * mode.
 */
using UnityEngine;

public class HideBehindCamera : MonoBehaviour {

	private Transform m_transform;
	private MeshRenderer[] m_meshes;
	public float ForwardAngle = 0;
	public float PositionAngle = 0;
	public float RearVisThreshold = -.5f;
	public bool Visiblity = true;

	void Awake () {
		m_transform = gameObject.GetComponent<Transform>();
		m_meshes = gameObject.GetComponentsInChildren<MeshRenderer>();
	}

	void Update() {
		bool newVisiblity = true;
		Transform cameraTransform = Camera.main.transform;
		Vector3 forward = cameraTransform.forward;

		ForwardAngle = PositionAngle = 0;
		Vector3 cameraPosition = cameraTransform.position;
		Vector3 thisPosition = m_transform.position;
		Vector3 positionDelta = (cameraPosition- thisPosition);
		Vector3 normalPositionDelta = positionDelta.normalized;
		// Dot product of the camera's forward vector with the direction towards the camera. At the
		// default threshold, values below -0.5 mean the object lies within 60 degrees of the view
		// direction.
		float angle = Vector3.Dot(forward,normalPositionDelta);
		PositionAngle  = angle;
		newVisiblity = angle < RearVisThreshold;

		if (newVisiblity!=Visiblity) {
			SetVisibility(newVisiblity);
		}
	}

	void SetVisibility(bool value) {
		Visiblity = value;
		foreach (var mesh in m_meshes) {
			mesh.enabled = value;
		}
	}
}

public class HideOnMode : MonoBehaviour {
	public GameMode Mode;

	/// <summary>
	/// Runs on the GameModeChanged broadcast sent by Game.SetMode.
	/// </summary>
	private void GameModeChanged() {
		renderer.enabled = Game.CurrentMode==Mode;
	}
}
