// Stand-in for the game engine's (UnityEngine) services: Time (simulated, advanced by Scene.Frame),
// Input (set by the start), Random (seedable), PlayerPrefs (kept in a file), Resources (text assets
// from the build output's Resources folder and prefabs registered by the start), Debug (the console),
// Screen, Application, LayerMask, Handheld and Gizmos.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float time;
		public static float deltaTime;
		public static float unscaledDeltaTime;
		public static float realtimeSinceStartup;
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static int frameCount;

		internal static void BeginFrame(float realDelta)
		{
			++frameCount;
			unscaledDeltaTime = realDelta;
			realtimeSinceStartup += realDelta;
			deltaTime = realDelta * timeScale;
			time += deltaTime;
		}
	}

	public enum KeyCode
	{
		None,
		Space,
		S
	}

	public struct Touch
	{
		public Vector2 position;
	}

	public static class Input
	{
		private static bool sm_Mouse;
		private static bool sm_MouseDown;
		private static readonly HashSet<KeyCode> sm_Keys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> sm_KeysDown = new HashSet<KeyCode>();

		public static Vector3 mousePosition;

		/// <summary>
		/// Always 0 in this stub, so no touch is ever reported, unlike Unity, which counts the
		/// touches on the screen.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return new Touch(); }
		/// <summary>
		/// Only button 0 is simulated, so for buttons 1 and 2 this and GetMouseButtonDown always
		/// give false, unlike Unity, which also reads the right and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && sm_Mouse; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && sm_MouseDown; }
		public static bool GetKey(KeyCode key) { return sm_Keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return sm_KeysDown.Contains(key); }

		/// <summary>
		/// Called by the start: presses or releases the mouse (a touch) at a screen position.
		/// </summary>
		public static void SetMouse(bool down, Vector3 position)
		{
			mousePosition = position;
			sm_MouseDown |= down && !sm_Mouse;
			sm_Mouse = down;
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down && !sm_Keys.Contains(key))
			{
				sm_KeysDown.Add(key);
			}
			if (down)
			{
				sm_Keys.Add(key);
			}
			else
			{
				sm_Keys.Remove(key);
			}
		}

		internal static void EndFrame()
		{
			sm_MouseDown = false;
			sm_KeysDown.Clear();
		}
	}

	public static class Random
	{
		/// <summary>
		/// Seeded with 0, so every run draws the same sequence, unlike Unity, whose generator
		/// starts from a varying seed.
		/// </summary>
		private static readonly System.Random sm_Random = new System.Random(0);

		public static float value { get { return (float)sm_Random.NextDouble(); } }
		/// <summary>
		/// NextDouble stays below 1, so max itself is never returned, unlike Unity's float Range,
		/// which can return max.
		/// </summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return max <= min ? min : sm_Random.Next(min, max); }
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, int> sm_Ints;

		/// <summary>
		/// The file the save is kept in; tests point it elsewhere.
		/// </summary>
		public static string FilePath = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

		private static Dictionary<string, int> Ints
		{
			get
			{
				if (sm_Ints == null)
				{
					sm_Ints = new Dictionary<string, int>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int tab = line.LastIndexOf('\t');
							if (tab > 0)
							{
								sm_Ints[line.Substring(0, tab)] = int.Parse(line.Substring(tab + 1));
							}
						}
					}
				}
				return sm_Ints;
			}
		}

		/// <summary>
		/// Forgets what was read, so the next call reads the file again (a restart).
		/// </summary>
		public static void Reload() { sm_Ints = null; }

		public static bool HasKey(string key) { return Ints.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int v; return Ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Ints[key] = value; }
		public static void DeleteAll() { Ints.Clear(); }

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, int> pair in Ints)
			{
				lines.Add(pair.Key + "\t" + pair.Value);
			}
			File.WriteAllLines(FilePath, lines);
		}
	}

	public class TextAsset : Object
	{
		private readonly string m_Text;

		public TextAsset(string text) { m_Text = text; }

		public string text { get { return m_Text; } }
	}

	public static class Resources
	{
		private static readonly Dictionary<string, Object> sm_Registered = new Dictionary<string, Object>();

		/// <summary>
		/// Called by the start: makes a prefab loadable by its path.
		/// </summary>
		public static void Register(string path, Object asset) { sm_Registered[path] = asset; }

		public static Object Load(string path)
		{
			Object asset;
			if (sm_Registered.TryGetValue(path, out asset))
			{
				return asset;
			}
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string file = Path.GetFileName(path);
			if (Directory.Exists(folder))
			{
				foreach (string candidate in Directory.GetFiles(folder))
				{
					if (Path.GetFileNameWithoutExtension(candidate) == file)
					{
						return new TextAsset(File.ReadAllText(candidate));
					}
				}
			}
			return null;
		}

		public static void UnloadUnusedAssets() { }
	}

	public static class Debug
	{
		/// <summary>
		/// Exceptions the scripts threw, counted for the start.
		/// </summary>
		public static int sm_ExceptionCount;

		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }

		public static void LogException(Exception exception)
		{
			++sm_ExceptionCount;
			string where = "";
			foreach (string frame in (exception.StackTrace ?? "").Split('\n'))
			{
				if (!frame.Trim().StartsWith("at System."))
				{
					where = " " + frame.Trim();
					break;
				}
			}
			Console.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message + where);
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed sizes, unlike Unity, which reports the real screen or window size.
		/// </summary>
		public static int width = 1136;
		public static int height = 640;
	}

	public static class Application
	{
		public static int targetFrameRate = -1;

		/// <summary>
		/// Writes no file in this stub, unlike Unity, which saves the screenshot as a PNG.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize) { }
	}

	public static class LayerMask
	{
		private static readonly Dictionary<string, int> sm_Layers = new Dictionary<string, int> { { "Default", 0 } };

		public static int NameToLayer(string layerName)
		{
			int layer;
			if (!sm_Layers.TryGetValue(layerName, out layer))
			{
				// An unknown name gets a new number here (the first gives 1 + 7 = 8) instead of
				// -1, which Unity returns for a layer that is not defined.
				layer = sm_Layers.Count + 7;
				sm_Layers[layerName] = layer;
			}
			return layer;
		}
	}

	public enum AndroidActivityIndicatorStyle
	{
		DontShow = -1,
		Large = 0
	}

	public static class Handheld
	{
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void StopActivityIndicator() { }
	}

	public static class Gizmos
	{
		public static Color color;

		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}
}
