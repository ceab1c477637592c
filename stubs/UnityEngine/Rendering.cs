// Stand-in for the game engine's (UnityEngine) rendering, audio and particle types: nothing is
// drawn or played, each object only keeps the state the scripts set and read back. The camera
// does the orthographic screen/world maths for real.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Behaviour
	{
		private Material m_Material;
		private Material m_SharedMaterial = new Material((Shader)null);

		public string sortingLayerName = "Default";
		public int sortingLayerID;
		public int sortingOrder;

		public Material sharedMaterial { get { return m_SharedMaterial; } set { m_SharedMaterial = value; m_Material = null; } }

		public Material material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = new Material(m_SharedMaterial);
				}
				return m_Material;
			}
			set { m_Material = value; }
		}

		public Material[] materials { get { return new Material[] { material }; } }

		/// <summary>
		/// The world-space box of the object's mesh, or a point at its position.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
				Bounds world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				world.Encapsulate(transform.TransformPoint(local.max));
				return world;
			}
		}

		/// <summary>
		/// This is true only when the centre of bounds falls inside the main camera's screen
		/// rectangle. Unity instead reports whether any camera, the editor's scene view included,
		/// would draw the renderer, so a partly visible object or one seen only by another camera
		/// gives a different answer here.
		/// </summary>
		public bool isVisible
		{
			get
			{
				Camera cam = Camera.main;
				if (!enabled || !gameObject.activeInHierarchy || cam == null)
				{
					return false;
				}
				Vector3 p = cam.WorldToScreenPoint(bounds.center);
				return p.x >= 0f && p.x <= cam.pixelWidth && p.y >= 0f && p.y <= cam.pixelHeight;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		private readonly Dictionary<int, Vector3> m_Positions = new Dictionary<int, Vector3>();

		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
		public float startWidth = 1f;
		public float endWidth = 1f;
	}

	public class MeshFilter : Component
	{
		private Mesh m_Mesh;

		public Mesh sharedMesh;

		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
				{
					m_Mesh = sharedMesh != null ? sharedMesh.Copy() : new Mesh();
					sharedMesh = m_Mesh;
				}
				return m_Mesh;
			}
			set { m_Mesh = sharedMesh = value; }
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Color[] colors = new Color[0];
		public Color32[] colors32 = new Color32[0];
		public Bounds bounds;

		public int vertexCount { get { return vertices.Length; } }

		internal Mesh Copy()
		{
			Mesh copy = (Mesh)ShallowCopy();
			copy.vertices = (Vector3[])vertices.Clone();
			copy.uv = (Vector2[])uv.Clone();
			copy.triangles = (int[])triangles.Clone();
			copy.colors = (Color[])colors.Clone();
			copy.colors32 = (Color32[])colors32.Clone();
			return copy;
		}

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
			colors = new Color[0];
			colors32 = new Color32[0];
		}

		public void RecalculateBounds()
		{
			bounds = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
			foreach (Vector3 v in vertices)
			{
				bounds.Encapsulate(v);
			}
		}

		public void RecalculateNormals() { }
		public void Optimize() { }
		public void MarkDynamic() { }
	}

	public class Shader : Object
	{
	}

	public class Texture : Object
	{
		public int width;
		public int height;
		public FilterMode filterMode;
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public class Material : Object
	{
		private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		public Shader shader;
		public Texture mainTexture;

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			mainTexture = source.mainTexture;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetFloat(string propertyName, float value) { m_Properties[propertyName] = value; }
		public void SetColor(string propertyName, Color value) { m_Properties[propertyName] = value; }
		public void SetTextureScale(string propertyName, Vector2 scale) { m_Properties[propertyName + "_Scale"] = scale; }

		/// <summary>
		/// The property name is ignored and mainTexture is always returned, unlike Unity, which
		/// returns the texture bound to the named property.
		/// </summary>
		public Texture GetTexture(string propertyName) { return mainTexture; }

		public Color GetColor(string propertyName)
		{
			object value;
			return m_Properties.TryGetValue(propertyName, out value) ? (Color)value : Color.white;
		}
	}

	public enum RenderTextureFormat
	{
		ARGB32,
		Default
	}

	public class RenderTexture : Texture
	{
		public RenderTextureFormat format;
		public bool generateMips;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public bool Create() { return true; }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer, format); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera cam = go.GetComponent<Camera>();
					if (cam != null && cam.enabled)
					{
						return cam;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Both sizes are the whole screen's even when targetTexture is set, while Unity's pixel
		/// size follows the target texture and the viewport rectangle.
		/// </summary>
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float x = (position.x / pixelWidth - 0.5f) * 2f * orthographicSize * aspect;
			float y = (position.y / pixelHeight - 0.5f) * 2f * orthographicSize;
			return new Vector3(c.x + x, c.y + y, c.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 d = position - transform.position;
			float x = (d.x / (2f * orthographicSize * aspect) + 0.5f) * pixelWidth;
			float y = (d.y / (2f * orthographicSize) + 0.5f) * pixelHeight;
			return new Vector3(x, y, d.z);
		}

		public void RenderWithShader(Shader shader, string replacementTag) { }
	}

	public class AudioClip : Object
	{
		public float length = 1f;
	}

	public class AudioSource : Behaviour
	{
		private bool m_Playing;
		private float m_StartTime;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public float pan;
		public bool loop;

		public bool isPlaying
		{
			get
			{
				if (m_Playing && !loop && clip != null && Time.realtimeSinceStartup - m_StartTime >= clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f))
				{
					m_Playing = false;
				}
				return m_Playing;
			}
		}

		public void Play() { PlayDelayed(0f); }

		public void PlayDelayed(float delay)
		{
			m_Playing = clip != null;
			m_StartTime = Time.realtimeSinceStartup + delay;
		}

		public void Stop() { m_Playing = false; }
		public void Pause() { m_Playing = false; }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	[RequireComponent(typeof(ParticleSystemRenderer))]
	public class ParticleSystem : Component
	{
		private bool m_Playing;

		public float emissionRate = 10f;

		public bool isPlaying { get { return m_Playing; } }

		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
		public void Clear() { }
		public void Simulate(float t, bool withChildren, bool restart) { }
	}
}
