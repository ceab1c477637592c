using UnityEngine;
using System.Collections.Generic;

// This MonoBehavior manages all scrolling parallax objects in the game, allowing them to update independently or at the same time with cached space information

public class ParallaxObjectManager : MonoBehaviour {
	/// <summary>
	/// Static list that objects add themselves to in Awake; it outlives scene loads, so every
	/// object has to remove itself in OnDestroy.
	/// </summary>
	public static List<ParallaxObject> sm_ParallaxObjects = new List<ParallaxObject>();

	private Camera m_Camera;
	private Transform m_CameraTransform;
	
	void Awake() {
		GameCamera.OnCameraUpdate += OnCameraUpdate;
		m_Camera = Camera.main;
		m_CameraTransform = m_Camera.transform;
	}
	
	void OnCameraUpdate() {
		// Camera size and position are computed once per update and shared by every object instead
		// of each object querying the camera.
		int count = sm_ParallaxObjects.Count;
		
		Vector3 cameraPosition = m_CameraTransform.position;
		float cameraHeight = 2f * m_Camera.orthographicSize;
		float cameraWidth = cameraHeight * m_Camera.aspect;
		
		for(int i = 0; i < count; i ++) {
			sm_ParallaxObjects[i].UpdateParallax(cameraPosition, cameraWidth);
		}
	}
	
	void OnDestroy() {
		GameCamera.OnCameraUpdate -= OnCameraUpdate;
	}
}
