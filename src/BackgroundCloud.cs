/*
 * Keeps a background cloud mesh lined up horizontally with the main camera and scrolls its texture
 * so it seems to move more slowly than the camera. It also tints the cloud from the current sky
 * gradient. Handlers for camera updates and sky colour changes are added in Awake and removed in
 * OnDestroy. Because the shared material is edited, every renderer that uses it changes at the
 * same time.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
//-----------------------------------------------------------------
public class BackgroundCloud : MonoBehaviour
{
	public float m_ParallaxScale;

	private Transform m_CameraTransform;
	private Transform m_Transform;
	
	private Material m_Material;

	//---------------------------------------------------
	void Awake()
	{
		m_Transform = transform;

		// Read only once, so a camera tagged MainCamera must exist when Awake runs.
		m_CameraTransform = Camera.main.transform;

		GameCamera.OnCameraUpdate += OnCameraUpdate;
		GradientSky.ColoursChanged += OnColorsChanged;

		m_Material = GetComponent<MeshRenderer>().sharedMaterial;
	}

	//---------------------------------------------------
	void OnDestroy()
	{
		GameCamera.OnCameraUpdate -= OnCameraUpdate;
		GradientSky.ColoursChanged -= OnColorsChanged;
	}

	//---------------------------------------------------
	void OnCameraUpdate()
	{
		Vector3 localPos = m_Transform.position;
		localPos.x = m_CameraTransform.position.x;
		m_Transform.position = localPos;

		// The scroll offset is the camera x times m_ParallaxScale. For example, a camera at x=100
		// with a scale of 0.1 gives 10, so the texture slides at a tenth of the camera's speed
		// while the mesh itself follows the camera.
		m_Material.SetFloat("_XScroll", localPos.x * m_ParallaxScale);
	}


	//------------------------------------------------------------------------
	void OnColorsChanged(GradientSky.SkySettings currentSettings)
	{
		m_Material.SetColor("_BaseColor", currentSettings.m_DistantBGCloudColor);
	}


}
