/*
 * Draws a tall vertical strip of coloured bands behind the scene and blends it, along with
 * background shader greyscale, a world tint alpha and rain emission, from one sky setting to
 * another. Awake hashes the names, copies the initial sky's colours into the source, builds the
 * mesh, applies the colours at full blend and subscribes to camera and controller events.
 * SetNewDestColor snapshots the on-screen colours as the source, points the destination at a new
 * entry and starts UpdateInterpolation. That coroutine advances the blend by camera x movement and
 * runs LerpColors then ApplyColors each frame. Each blended state is broadcast through the static
 * ColoursChanged delegate.
 */
using UnityEngine;

[RequireComponent (typeof (MeshFilter), typeof (MeshRenderer))]
public class GradientSky : MonoBehaviour {

	[System.Serializable]
	public class SkySettings
	{
		/// <summary>
		/// GetSkyFromType finds an entry by the hash of this string, and SetNewDestColor compares
		/// it against the current destination to skip repeat requests.
		/// </summary>
		public string m_Name;
		public Color32 m_SpaceColorTop;
		public Color32 m_SpaceColorBottom;
		public Color32 m_TopColor;
		public Color32 m_BaseColor;
		public Color32 m_OceanColorHighlight;
		public Color32 m_OceanColorTop;
		public Color32 m_OceanColorBottom;
		public Color32 m_BGSpriteColor;
		public Color32 m_DistantBGSpriteColor = Color.white;
		public Color32 m_DistantBGCloudColor;
		/// <summary>
		/// Only the alpha is used, by ApplyColors: zero hides the world colour object, anything
		/// else shows it with that alpha.
		/// </summary>
		public Color32 m_WorldColor = new Color32(0,0,0,0);
		/// <summary>
		/// A blended value above 0 switches both background materials to the greyscale shader and
		/// feeds this value to their _GreyScale property.
		/// </summary>
		public float m_BGGreyscale;
		/// <summary>
		/// Selects the rain rate at either end of a blend: the Awake emission rate when true, 0
		/// when false.
		/// </summary>
		public bool m_HasRain;
		public bool m_IsNightTime = false;
		/// <summary>
		/// Filled from m_Name.GetHashCode() in Awake; lookups compare only this hash, so of two
		/// names with equal hashes the first entry wins.
		/// </summary>
		private int m_NameHash;

		public void SetNameHash(int hash)
		{
			m_NameHash = hash;
		}

		public int GetNameHash()
		{
			return m_NameHash;
		}
	}

	[System.Serializable]
	public class SkyMapping
	{
		public GameController.AreaType m_AreaType;
		public string skyType;
		/// <summary>
		/// Set from skyType's hash in Awake.
		/// </summary>
		private int m_TypeHash;

		public void SetTypeHash(int hash)
		{
			m_TypeHash = hash;
		}

		public int GetTypeHash()
		{
			return m_TypeHash;
		}
	}
	
	/// <summary>
	/// Index into m_SkySettings for the sky shown at start; it must be in range whenever that array
	/// is non-empty.
	/// </summary>
	public int m_InitialSkySettings;

	/// <summary>
	/// Band heights are stacked upward from the bottom of the mesh, and m_Width is split evenly
	/// about the local origin.
	/// </summary>
	public int m_BottomHeight = 60;
	public int m_MiddleHeight = 30;
	public int m_TopHeight = 60;
	public int m_SpaceHeight = 60;
	public int m_SpaceTopHeight = 60;
	public int m_Width = 150;
	public bool m_RandomInterp = false;
	public bool m_ForceInterp = false;
	
	public SkySettings[] m_SkySettings;
	public SkyMapping[] m_SkyMappings;
	
	/// <summary>
	/// Current holds the blended result, source the snapshot a blend starts from, and destination
	/// references an m_SkySettings entry directly rather than a copy.
	/// </summary>
	private SkySettings m_CurrentSkySettings = new SkySettings();
	private SkySettings m_SourceSkySettings = new SkySettings();
	private SkySettings m_DestSkySettings;
	private Material m_BackgroundMaterial;
	private Material m_DistantBackgroundMaterial;
	private Material m_WorldColorMaterial;
	private Transform m_Transform;
	private Transform m_CameraTransform;
	private Mesh m_Mesh;
	private Vector3[] m_Vertices;
	private int[] m_Triangles;
	private Color32[] m_Colors;
	/// <summary>
	/// Blend factor from 0 (source) to 1 (destination); LerpColors reads it for every field.
	/// </summary>
	private float m_SkyInterp;
	/// <summary>
	/// Camera x at the previous blend step; only the movement since then advances the blend.
	/// </summary>
	private float m_PrevCameraPosition;
	private float m_DefaultRainEmissionRate;
	private bool m_InterpActive;
	/// <summary>
	/// Signed multiplier on camera movement set by OnAreaTypeChanged; at 0 the blend does not move
	/// while the game runs.
	/// </summary>
	private int m_BackgroundSwitchDirection;

	public ParticleSystem m_RainEffect;

	public float m_InterpSpeed = 1;

	public Shader m_GreyscaleShader;

	public Shader m_ColorShader;

	public delegate void OnColorsChanged(SkySettings currentSettings);
	public static OnColorsChanged ColoursChanged;

	public GameObject m_BackgroundObject;

	public GameObject m_DistantBackgroundObject;

	public GameObject m_WorldColorObject;
	
	public Color32 OceanColorTop
	{
		get { return m_CurrentSkySettings.m_OceanColorTop; }
	}
	
	public Color32 OceanColorBottom
	{
		get { return m_CurrentSkySettings.m_OceanColorBottom; }
	}
	
	public Color32 OceanColorHighlight
	{
		get { return m_CurrentSkySettings.m_OceanColorHighlight; }
	}
	
	public Color32 BGSpriteColor
	{
		get { return m_CurrentSkySettings.m_BGSpriteColor; }
	}

	void Awake () {
		if(m_SkySettings.Length > 0)
		{
			foreach(SkySettings setting in m_SkySettings)
				setting.SetNameHash(setting.m_Name.GetHashCode());
	
			// The source gets the destination's colours so the first LerpColors at factor 1 shows
			// this sky; m_HasRain is not copied and stays false.
			m_DestSkySettings = m_SkySettings[m_InitialSkySettings];
			m_SourceSkySettings.m_TopColor = m_DestSkySettings.m_TopColor;
			m_SourceSkySettings.m_BaseColor = m_DestSkySettings.m_BaseColor;
			m_SourceSkySettings.m_OceanColorTop = m_DestSkySettings.m_OceanColorTop;
			m_SourceSkySettings.m_OceanColorBottom = m_DestSkySettings.m_OceanColorBottom;
			m_SourceSkySettings.m_BGSpriteColor = m_DestSkySettings.m_BGSpriteColor;
			m_SourceSkySettings.m_DistantBGSpriteColor = m_DestSkySettings.m_DistantBGSpriteColor;
			m_SourceSkySettings.m_DistantBGCloudColor = m_DestSkySettings.m_DistantBGCloudColor;
			m_SourceSkySettings.m_WorldColor = m_DestSkySettings.m_WorldColor;
			m_SourceSkySettings.m_OceanColorHighlight = m_DestSkySettings.m_OceanColorHighlight;
			m_SourceSkySettings.m_SpaceColorTop = m_DestSkySettings.m_SpaceColorTop;
			m_SourceSkySettings.m_SpaceColorBottom = m_DestSkySettings.m_SpaceColorBottom;
			m_SourceSkySettings.m_BGGreyscale = m_DestSkySettings.m_BGGreyscale;
		}

		if(m_SkyMappings.Length > 0)
		{
			foreach(SkyMapping mapping in m_SkyMappings)
				mapping.SetTypeHash(mapping.skyType.GetHashCode());
		}

		m_Transform = transform;
		m_CameraTransform = Camera.main.transform;
		m_Mesh = new Mesh ();
		GetComponent<MeshFilter>().sharedMesh = m_Mesh;
		m_Mesh.name = "Sky Mesh";
		// The inspector emission rate becomes the full-rain rate that LerpColors blends to and
		// from.
		m_DefaultRainEmissionRate = m_RainEffect.emissionRate;
		
		m_BackgroundMaterial = m_BackgroundObject.renderer.sharedMaterial;
		m_DistantBackgroundMaterial = m_DistantBackgroundObject.renderer.sharedMaterial;
		m_WorldColorMaterial = m_WorldColorObject.renderer.sharedMaterial;

		// Two vertices per band edge, six edges; the colour array is indexed to match.
		m_Vertices = new Vector3[12];
		m_Colors = new Color32[12];

		GenerateMesh();

		// At 1 the blend yields the destination colours exactly.
		m_SkyInterp = 1;

		LerpColors();
		ApplyColors();
		
		// Static and controller events; OnDestroy unsubscribes them.
		GameCamera.OnCameraUpdate += OnCameraUpdate;

		if(GameController.SharedController)
		{
			GameController.SharedController.OnAreaTypeChanged += OnAreaTypeChanged;
			GameController.SharedController.OnStartSkyInterpolation += OnStartSkyInterpolation;
		}
	}

	void OnDestroy()
	{
		GameCamera.OnCameraUpdate -= OnCameraUpdate;

		if(GameController.SharedController)
		{
			GameController.SharedController.OnAreaTypeChanged -= OnAreaTypeChanged;
			GameController.SharedController.OnStartSkyInterpolation -= OnStartSkyInterpolation;
		}
	}

	public bool IsNightTime()
	{
		// Reads the destination, so this turns true as soon as a blend toward a night sky begins.
		return m_DestSkySettings.m_IsNightTime;
	}

	void GenerateMesh()
	{
		// With the defaults, halfWidth is 75 and the edges fall at y -60, 0, 30, 90, 150 and 310
		// (the last edge has an extra 100).
		int halfWidth = (int)(m_Width * 0.5f);
		int offset = -60;
		int height = 0;
		int prevHeight = height;

		height = m_BottomHeight;
		m_Vertices[0] = new Vector3(-halfWidth, prevHeight + offset, 0);
		m_Vertices[1] = new Vector3(halfWidth, prevHeight + offset, 0);
		m_Vertices[2] = new Vector3(halfWidth, height + offset, 0);
		m_Vertices[3] = new Vector3(-halfWidth, height + offset, 0);

		height += m_MiddleHeight;
		m_Vertices[4] = new Vector3(-halfWidth, height + offset, 0);
		m_Vertices[5] = new Vector3(halfWidth, height + offset, 0);

		height += m_TopHeight;
		m_Vertices[6] = new Vector3(-halfWidth, height + offset, 0);
		m_Vertices[7] = new Vector3(halfWidth, height + offset, 0);

		height += m_SpaceHeight;
		m_Vertices[8] = new Vector3(-halfWidth, height + offset, 0);
		m_Vertices[9] = new Vector3(halfWidth, height + offset, 0);

		height += m_SpaceTopHeight;
		m_Vertices[10] = new Vector3(-halfWidth, height + offset + 100, 0);
		m_Vertices[11] = new Vector3(halfWidth, height + offset + 100, 0);

		m_Mesh.vertices = m_Vertices;
		// Five quads of two triangles: base band, base-to-top gradient, top band, top-to-space
		// gradient and space gradient.
		m_Mesh.triangles = new int []{
			0, 1, 2,
			0, 2, 3,
			
			3, 2, 5,
			3, 5, 4,

			4, 5, 7,
			7, 6, 4,

			6, 7, 9,
			9, 8, 6,

			8, 9, 11,
			11, 10, 8
		};
		// The colour array length must equal the vertex count of 12; the colours stay at zero
		// until ApplyColors fills them.
		m_Mesh.colors32 = m_Colors;
	}

	public SkySettings GetSkyFromType(string skyType)
	{
		// Returns null when no name hash matches.
		int skyTypeHash = skyType.GetHashCode();
		foreach(SkySettings settings in m_SkySettings)
		{
			if(settings.GetNameHash() == skyTypeHash)
				return settings;
		}
		return null;
	}

	void OnAreaTypeChanged(int direction)
	{
		m_BackgroundSwitchDirection = direction;
	}

	void OnStartSkyInterpolation()
	{
		// The area index wraps over the mappings: index 5 with 3 mappings picks mapping 2. An
		// empty m_SkyMappings makes the modulo throw.
		int currentIndex = GameController.SharedController.CurrentAreaIndex % m_SkyMappings.Length;
		SetNewDestColor(m_SkyMappings[currentIndex].skyType, false);
	}

	public GameController.AreaType GetAreaType(int stageIndex)
	{
		// Uses the controller's current area index, wrapped the same way as in
		// OnStartSkyInterpolation.
		int mappingIndex = GameController.SharedController.CurrentAreaIndex % m_SkyMappings.Length;
		return m_SkyMappings[mappingIndex].m_AreaType;
	}

	void OnCameraUpdate()
	{
		// Follows the camera on x only; y and z keep their values.
		Vector3 pos = m_Transform.position;
		pos.x = m_CameraTransform.position.x;
		m_Transform.position = pos;
	}

	public void ForceRegenerateMesh()
	{
		GenerateMesh();
	}
	
	System.Collections.IEnumerator UpdateInterpolation()
	{
		while(m_SkyInterp < 1)
		{
			float cameraPosition = m_CameraTransform.position.x;
			
			// Example: speed 0.01, direction 1 and a 5-unit move right adds 0.05, so 20 such
			// frames finish. Moving the other way lowers it, clamped at 0, and the loop ends only
			// at 1.
			m_SkyInterp = Mathf.Clamp01(m_SkyInterp + (cameraPosition - m_PrevCameraPosition) * m_BackgroundSwitchDirection * m_InterpSpeed);

			// Before the game starts the blend snaps straight to the destination.
			if(!GameController.SharedController.HasGameStarted)
			{
				m_SkyInterp = 1;
				m_PrevCameraPosition = cameraPosition;
			}

			LerpColors();
			ApplyColors();
			
			m_PrevCameraPosition = cameraPosition;
			yield return null;
		}
		
		// Cleared only when the blend reaches 1; SetNewDestColor sets it when a blend starts.
		m_InterpActive = false;
	}
	
	/// <summary>
	/// Vertices 0 to 3 and 4 to 7 share one colour each, so those bands are flat and the quads
	/// between them form gradients.
	/// </summary>
	void ApplyColors()
	{
		m_Colors[0] = m_CurrentSkySettings.m_BaseColor;
		m_Colors[1] = m_CurrentSkySettings.m_BaseColor;
		m_Colors[2] = m_CurrentSkySettings.m_BaseColor;
		m_Colors[3] = m_CurrentSkySettings.m_BaseColor;
		
		m_Colors[4] = m_CurrentSkySettings.m_TopColor;
		m_Colors[5] = m_CurrentSkySettings.m_TopColor;
		m_Colors[6] = m_CurrentSkySettings.m_TopColor;
		m_Colors[7] = m_CurrentSkySettings.m_TopColor;

		m_Colors[8] = m_CurrentSkySettings.m_SpaceColorBottom;
		m_Colors[9] = m_CurrentSkySettings.m_SpaceColorBottom;

		m_Colors[10] = m_CurrentSkySettings.m_SpaceColorTop;
		m_Colors[11] = m_CurrentSkySettings.m_SpaceColorTop;

		m_Mesh.colors32 = m_Colors;

		if(m_CurrentSkySettings.m_BGGreyscale > 0)
		{
			// The shader is assigned only when it differs, so repeated frames do not reassign it.
			if(m_BackgroundMaterial.shader != m_GreyscaleShader)
				m_BackgroundMaterial.shader = m_GreyscaleShader;

			if(m_DistantBackgroundMaterial.shader != m_GreyscaleShader)
				m_DistantBackgroundMaterial.shader = m_GreyscaleShader;

			m_BackgroundMaterial.SetFloat("_GreyScale", m_CurrentSkySettings.m_BGGreyscale);
			m_DistantBackgroundMaterial.SetFloat("_GreyScale", m_CurrentSkySettings.m_BGGreyscale);
		}
		else
		{
			if(m_BackgroundMaterial.shader != m_ColorShader)
				m_BackgroundMaterial.shader = m_ColorShader;

			if(m_DistantBackgroundMaterial.shader != m_ColorShader)
				m_DistantBackgroundMaterial.shader = m_ColorShader;
		}

		if(m_CurrentSkySettings.m_WorldColor.a != 0)
		{
			// RGB is kept from the material; only the alpha comes from the blended world colour.
			Color32 c = (Color32)m_WorldColorMaterial.GetColor("_Color");
			c.a = m_CurrentSkySettings.m_WorldColor.a;
			m_WorldColorObject.SetActive(true);
			m_WorldColorMaterial.SetColor("_Color", c);
		}
		else
		{
			m_WorldColorObject.SetActive(false);
		}
	}
	
	void LerpColors()
	{
		m_CurrentSkySettings.m_BaseColor = Color32.Lerp(m_SourceSkySettings.m_BaseColor, m_DestSkySettings.m_BaseColor, m_SkyInterp);
		m_CurrentSkySettings.m_TopColor = Color32.Lerp(m_SourceSkySettings.m_TopColor, m_DestSkySettings.m_TopColor, m_SkyInterp);
		m_CurrentSkySettings.m_OceanColorTop = Color32.Lerp(m_SourceSkySettings.m_OceanColorTop, m_DestSkySettings.m_OceanColorTop, m_SkyInterp);
		m_CurrentSkySettings.m_OceanColorBottom = Color32.Lerp(m_SourceSkySettings.m_OceanColorBottom, m_DestSkySettings.m_OceanColorBottom, m_SkyInterp);
		m_CurrentSkySettings.m_BGSpriteColor = Color32.Lerp(m_SourceSkySettings.m_BGSpriteColor, m_DestSkySettings.m_BGSpriteColor, m_SkyInterp);
		m_CurrentSkySettings.m_DistantBGSpriteColor = Color32.Lerp(m_SourceSkySettings.m_DistantBGSpriteColor, m_DestSkySettings.m_DistantBGSpriteColor, m_SkyInterp);
		m_CurrentSkySettings.m_DistantBGCloudColor = Color32.Lerp(m_SourceSkySettings.m_DistantBGCloudColor, m_DestSkySettings.m_DistantBGCloudColor, m_SkyInterp);
		m_CurrentSkySettings.m_WorldColor = Color32.Lerp(m_SourceSkySettings.m_WorldColor, m_DestSkySettings.m_WorldColor, m_SkyInterp);
		m_CurrentSkySettings.m_OceanColorHighlight = Color32.Lerp(m_SourceSkySettings.m_OceanColorHighlight, m_DestSkySettings.m_OceanColorHighlight, m_SkyInterp);
		m_CurrentSkySettings.m_SpaceColorBottom = Color32.Lerp(m_SourceSkySettings.m_SpaceColorBottom, m_DestSkySettings.m_SpaceColorBottom, m_SkyInterp);
		m_CurrentSkySettings.m_SpaceColorTop = Color32.Lerp(m_SourceSkySettings.m_SpaceColorTop, m_DestSkySettings.m_SpaceColorTop, m_SkyInterp);
		m_CurrentSkySettings.m_BGGreyscale = Mathf.Lerp(m_SourceSkySettings.m_BGGreyscale, m_DestSkySettings.m_BGGreyscale, m_SkyInterp);

		if (ColoursChanged != null)
		{
			ColoursChanged(m_CurrentSkySettings);
		}

		// Example: a default rate of 100 with rain only at the source gives 75 at factor 0.25,
		// then 0 at the end.
		float sourceRain = m_SourceSkySettings.m_HasRain ? m_DefaultRainEmissionRate : 0;
		float destRain = m_DestSkySettings.m_HasRain ? m_DefaultRainEmissionRate : 0;

		m_RainEffect.emissionRate = Mathf.Lerp(sourceRain, destRain, m_SkyInterp);

		// Play is called whenever emission is positive; nothing here stops the system, the rate
		// just falls to 0.
		if(m_RainEffect.emissionRate > 0)
			m_RainEffect.Play();
	}
	
	public void SetNewDestColor(string type, bool force)
	{
		// Stopping by name before starting again keeps two coroutines from advancing the same
		// factor.
		StopCoroutine("UpdateInterpolation");
		SkySettings settings = GetSkyFromType(type);
		// An unknown type changes nothing else, so a blend stopped above stays where it is.
		if(settings != null)
		{
			// A request for the sky already targeted is skipped unless force is set.
			if(settings.m_Name != m_DestSkySettings.m_Name || force)
			{
				// The source is copied field by field from the current blended colours, so a new
				// blend starts from whatever is on screen mid-transition. The rain flag comes from
				// the sky blended to last.
				m_SourceSkySettings.m_OceanColorBottom = m_CurrentSkySettings.m_OceanColorBottom;
				m_SourceSkySettings.m_BGSpriteColor = m_CurrentSkySettings.m_BGSpriteColor;
				m_SourceSkySettings.m_DistantBGSpriteColor = m_CurrentSkySettings.m_DistantBGSpriteColor;
				m_SourceSkySettings.m_DistantBGCloudColor = m_CurrentSkySettings.m_DistantBGCloudColor;
				m_SourceSkySettings.m_OceanColorTop = m_CurrentSkySettings.m_OceanColorTop;
				m_SourceSkySettings.m_OceanColorHighlight = m_CurrentSkySettings.m_OceanColorHighlight;
				m_SourceSkySettings.m_BaseColor = m_CurrentSkySettings.m_BaseColor;
				m_SourceSkySettings.m_TopColor = m_CurrentSkySettings.m_TopColor;
				m_SourceSkySettings.m_WorldColor = m_CurrentSkySettings.m_WorldColor;
				m_SourceSkySettings.m_BGGreyscale = m_CurrentSkySettings.m_BGGreyscale;
				m_SourceSkySettings.m_SpaceColorTop = m_CurrentSkySettings.m_SpaceColorTop;
				m_SourceSkySettings.m_SpaceColorBottom = m_CurrentSkySettings.m_SpaceColorBottom;
				m_SourceSkySettings.m_HasRain = m_DestSkySettings.m_HasRain;
				
				m_DestSkySettings = settings;

				m_CurrentSkySettings.m_Name = type;
				// The movement counts from the camera's position now, so the first step does not
				// jump.
				m_PrevCameraPosition = m_CameraTransform.position.x;
				m_SkyInterp = 0;
				m_InterpActive = true;
				StartCoroutine("UpdateInterpolation");
			}
		}
	}

}
