// Stand-in for the game engine's (UnityEngine) player loop: the simulated scene that holds every
// GameObject, runs the lifecycle messages, coroutines, fixed steps and deferred destruction, and
// the scene filler that gives null serialized references an object, as a scene file would.
// Null fields of serializable classes get an instance, as the engine's serializer gives them.
// The start (host/) drives it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Scene
	{
		internal static readonly List<GameObject> sm_GameObjects = new List<GameObject>();
		private static readonly List<Component> sm_Components = new List<Component>();
		private static readonly List<Coroutine> sm_Coroutines = new List<Coroutine>();
		private static readonly List<Object> sm_DestroyQueue = new List<Object>();
		private static readonly List<KeyValuePair<float, Object>> sm_TimedDestroys = new List<KeyValuePair<float, Object>>();
		private static readonly Dictionary<string, MethodInfo> sm_Methods = new Dictionary<string, MethodInfo>();
		private static readonly List<Component> sm_Loaded = new List<Component>();
		private static float sm_FixedTimeAccumulator;

		/// <summary>
		/// While set, new GameObjects are prefabs: kept out of the scene and its lifecycle, and out
		/// of the filler, as the start builds them whole.
		/// </summary>
		public static bool sm_MakingPrefabs;

		/// <summary>
		/// While set, added components wait for EndLoad before their Awake and OnEnable.
		/// </summary>
		public static bool sm_Loading;

		public static void BeginLoad()
		{
			sm_Loading = true;
		}

		/// <summary>
		/// Fills the null serialized references of what was built since BeginLoad, then wakes the scene.
		/// </summary>
		public static void EndLoad()
		{
			FillReferences();
			sm_Loading = false;
			List<Component> loaded = new List<Component>(sm_Loaded);
			sm_Loaded.Clear();
			foreach (Component c in loaded)
			{
				if (Object.IsAlive(c) && c.gameObject.InScene && c.gameObject.activeInHierarchy)
				{
					Wake(c);
				}
			}
		}

		/// <summary>
		/// Gives what was built since BeginLoad its null serialized references; EndLoad does it too.
		/// </summary>
		public static void FillReferences()
		{
			for (int i = 0; i < sm_Loaded.Count; ++i)
			{
				Fill(sm_Loaded[i]);
			}
		}

		/// <summary>
		/// Every live component of a type in the scene, active or not, in creation order.
		/// </summary>
		public static List<T> Components<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach (Component c in sm_Components)
			{
				if (c is T && Object.IsAlive(c) && c.gameObject.InScene)
				{
					found.Add((T)c);
				}
			}
			return found;
		}

		private static bool IsSerialized(FieldInfo field)
		{
			return !field.IsStatic && !field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly
				&& (field.IsPublic || field.IsDefined(typeof(SerializeField), false));
		}

		private static void Fill(Component owner)
		{
			if (owner.m_Filled)
			{
				return;
			}
			owner.m_Filled = true;
			for (Type type = owner.GetType(); type != null && type.Assembly != typeof(Scene).Assembly; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type fieldType = field.FieldType;
					bool isReference = fieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(fieldType);
					if (!isReference || fieldType.IsAbstract || !IsSerialized(field) || Object.IsAlive((Object)field.GetValue(owner)))
					{
						continue;
					}
					// Unity leaves an unassigned serialized reference null. Here it gets the only
					// live, non-blank component of that type in the scene, or in the owner's own
					// hierarchy for an object outside the scene. When there is none or more than
					// one, or the field is a GameObject or Transform, a new child named after the
					// field is made instead, at most three blank levels deep.
					Component single = fieldType == typeof(GameObject) || fieldType == typeof(Transform) ? null : FindSingle(fieldType, owner);
					if (single == null)
					{
						// Blanks are filled a few levels deep, so that types naming each other end.
						int depth = owner.gameObject.m_BlankDepth + 1;
						if (depth > 3)
						{
							continue;
						}
						GameObject blank = new GameObject(field.Name);
						blank.transform.SetParent(owner.transform, false);
						blank.m_BlankDepth = depth;
						single = fieldType == typeof(GameObject) || fieldType == typeof(Transform) ? blank.transform : blank.AddComponent(fieldType);
					}
					field.SetValue(owner, fieldType == typeof(GameObject) ? (object)single.gameObject : single);
				}
			}
		}

		private static Component FindSingle(Type type, Component owner)
		{
			Component found = null;
			bool inScene = owner.gameObject.InScene;
			foreach (Component c in sm_Components)
			{
				bool candidate = inScene ? c.gameObject.InScene : c.transform.root == owner.transform.root;
				if (Object.IsAlive(c) && type.IsInstanceOfType(c) && candidate && c.gameObject.m_BlankDepth == 0)
				{
					if (found != null)
					{
						return null;
					}
					found = c;
				}
			}
			return found;
		}

		internal static IEnumerable<GameObject> Tree(GameObject root)
		{
			yield return root;
			foreach (Transform child in new List<Transform>(root.transform.m_Children))
			{
				foreach (GameObject go in Tree(child.gameObject))
				{
					yield return go;
				}
			}
		}

		internal static List<GameObject> ActiveObjects(GameObject root)
		{
			List<GameObject> active = new List<GameObject>();
			foreach (GameObject go in Tree(root))
			{
				if (go.activeInHierarchy)
				{
					active.Add(go);
				}
			}
			return active;
		}

		internal static void OnActivationChanged(GameObject root, List<GameObject> before)
		{
			if (sm_Loading || !root.InScene)
			{
				return;
			}
			foreach (GameObject go in new List<GameObject>(Tree(root)))
			{
				bool was = before.Contains(go);
				bool now = go.activeInHierarchy;
				if (!was && now)
				{
					foreach (Component c in go.m_Components.ToArray())
					{
						Wake(c);
					}
				}
				else if (was && !now)
				{
					foreach (Component c in go.m_Components.ToArray())
					{
						Behaviour b = c as Behaviour;
						if (b != null && b.enabled && b.m_Awoken)
						{
							Call(b, "OnDisable");
						}
						StopCoroutines(c, null);
					}
				}
			}
		}

		internal static bool IsLive(Behaviour b)
		{
			return b.m_Awoken && b.enabled && b.gameObject.activeInHierarchy;
		}

		internal static void OnEnabledChanged(Behaviour b, bool wasLive)
		{
			if (sm_Loading || !b.gameObject.InScene)
			{
				return;
			}
			if (!b.m_Awoken && b.enabled && b.gameObject.activeInHierarchy)
			{
				Wake(b);
			}
			else if (!wasLive && IsLive(b))
			{
				Call(b, "OnEnable");
			}
			else if (wasLive && !IsLive(b))
			{
				Call(b, "OnDisable");
			}
		}

		/// <summary>
		/// Gives a new component's null fields of serializable classes an instance, as the
		/// engine's serializer does.
		/// </summary>
		private static void InitSerializable(Component c)
		{
			for (Type type = c.GetType(); type != null && type.Assembly != typeof(Scene).Assembly; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type fieldType = field.FieldType;
					if (IsSerialized(field) && fieldType.IsClass && fieldType.Assembly != typeof(string).Assembly && fieldType.IsDefined(typeof(SerializableAttribute), false) && field.GetValue(c) == null)
					{
						field.SetValue(c, Activator.CreateInstance(fieldType, true));
					}
				}
			}
		}

		internal static void OnComponentAdded(Component c)
		{
			InitSerializable(c);
			sm_Components.Add(c);
			if (sm_Loading && !c.gameObject.m_IsPrefab)
			{
				sm_Loaded.Add(c);
				return;
			}
			c.m_Filled = true;
			if (c.gameObject.InScene && c.gameObject.activeInHierarchy)
			{
				Wake(c);
			}
		}

		private static void Wake(Component c)
		{
			if (!c.m_Awoken)
			{
				c.m_Awoken = true;
				Call(c, "Awake");
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && Object.IsAlive(b) && b.gameObject.activeInHierarchy)
			{
				Call(b, "OnEnable");
			}
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo method;
			if (!sm_Methods.TryGetValue(key, out method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && m.GetParameters().Length <= 1)
						{
							method = m;
							break;
						}
					}
				}
				sm_Methods[key] = method;
			}
			return method;
		}

		internal static bool Call(Component c, string name, params object[] args)
		{
			MethodInfo method = FindMethod(c.GetType(), name);
			if (method == null)
			{
				return false;
			}
			object[] actual = method.GetParameters().Length == 0 ? null : (args.Length > 0 ? args : new object[] { null });
			try
			{
				object result = method.Invoke(c, actual);
				if (result is IEnumerator && c is MonoBehaviour)
				{
					StartCoroutine((MonoBehaviour)c, (IEnumerator)result, name);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static bool Send(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (Object.IsAlive(c))
				{
					received |= Call(c, name, value);
				}
			}
			return received;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine, name);
			sm_Coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(Component owner, string name)
		{
			foreach (Coroutine co in sm_Coroutines)
			{
				if (co.m_Owner == (object)owner && (name == null || co.m_MethodName == name))
				{
					co.m_Done = true;
				}
			}
		}

		private static void Step(Coroutine co)
		{
			co.m_Waiting = null;
			co.m_ResumeTime = 0f;
			co.m_LastFrame = Time.frameCount;
			while (!co.m_Done)
			{
				IEnumerator top = co.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.m_Done = true;
					return;
				}
				if (!more)
				{
					co.m_Stack.Pop();
					co.m_Done = co.m_Stack.Count == 0;
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					co.m_Stack.Push((IEnumerator)current);
					continue;
				}
				if (current is WaitForSeconds)
				{
					co.m_ResumeTime = Time.time + ((WaitForSeconds)current).m_Seconds;
				}
				// Any other yielded value, such as WaitForEndOfFrame or WaitForFixedUpdate, only
				// waits for the coroutine pass after the next Update. Unity resumes those at the
				// end of the frame and after a fixed step.
				co.m_Waiting = current as Coroutine;
				return;
			}
		}

		internal static Object Instantiate(Object original)
		{
			GameObject source = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<GameObject> sources = new List<GameObject>(Tree(source));
			List<KeyValuePair<Component, Component>> copies = new List<KeyValuePair<Component, Component>>();
			bool prefabs = sm_MakingPrefabs;
			sm_MakingPrefabs = false;
			foreach (GameObject go in sources)
			{
				GameObject copy = new GameObject(go == source ? go.name + "(Clone)" : go.name);
				copy.tag = go.tag;
				copy.layer = go.layer;
				copy.m_ActiveSelf = go.m_ActiveSelf;
				map[go] = copy;
				map[go.transform] = copy.transform;
				copy.transform.localPosition = go.transform.localPosition;
				copy.transform.localRotation = go.transform.localRotation;
				copy.transform.localScale = go.transform.localScale;
				foreach (Component c in go.m_Components)
				{
					if (c is Transform || c.m_Destroyed)
					{
						continue;
					}
					Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
					cc.m_GameObject = copy;
					cc.m_Filled = true;
					copy.m_Components.Add(cc);
					map[c] = cc;
					copies.Add(new KeyValuePair<Component, Component>(c, cc));
				}
			}
			sm_MakingPrefabs = prefabs;
			foreach (GameObject go in sources)
			{
				if (go != source)
				{
					Transform t = ((GameObject)map[go]).transform;
					Transform p = (Transform)map[go.transform.parent];
					typeof(Transform).GetField("m_Parent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(t, p);
					p.m_Children.Add(t);
				}
			}
			foreach (KeyValuePair<Component, Component> pair in copies)
			{
				for (Type type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
				{
					bool engine = type.Assembly == typeof(Scene).Assembly;
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if ((engine || IsSerialized(field)) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
						{
							field.SetValue(pair.Value, CopyValue(field.GetValue(pair.Key), map));
						}
					}
				}
			}
			GameObject root = (GameObject)map[source];
			foreach (KeyValuePair<Component, Component> pair in copies)
			{
				sm_Components.Add(pair.Value);
				if (sm_Loading)
				{
					sm_Loaded.Add(pair.Value);
				}
			}
			if (!sm_Loading && root.InScene)
			{
				foreach (KeyValuePair<Component, Component> pair in copies)
				{
					if (pair.Value.gameObject.activeInHierarchy)
					{
						Wake(pair.Value);
					}
				}
			}
			return map[original];
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; ++i)
				{
					copy.SetValue(CopyValue(copy.GetValue(i), map), i);
				}
				return copy;
			}
			IList list = value as IList;
			if (list != null && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map));
				}
				return copy;
			}
			Type type = value.GetType();
			if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && type.Namespace != "System.Collections.Generic")
			{
				object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					field.SetValue(copy, CopyValue(field.GetValue(value), map));
				}
				return copy;
			}
			return value;
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (ReferenceEquals(obj, null))
			{
				return;
			}
			if (delay > 0f)
			{
				sm_TimedDestroys.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
			}
			else if (!sm_DestroyQueue.Contains(obj))
			{
				sm_DestroyQueue.Add(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj))
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> tree = new List<GameObject>(Tree(go));
				bool inScene = go.InScene;
				foreach (GameObject part in tree)
				{
					foreach (Component c in part.m_Components.ToArray())
					{
						EndComponent(c, inScene);
					}
				}
				foreach (GameObject part in tree)
				{
					part.m_Destroyed = true;
					sm_GameObjects.Remove(part);
				}
				if (!ReferenceEquals(go.transform.parent, null))
				{
					go.transform.parent.m_Children.Remove(go.transform);
				}
				return;
			}
			Component component = (Component)obj;
			EndComponent(component, component.gameObject.InScene);
			component.gameObject.m_Components.Remove(component);
		}

		private static void EndComponent(Component c, bool inScene)
		{
			Behaviour b = c as Behaviour;
			if (inScene && b != null && IsLive(b))
			{
				Call(b, "OnDisable");
			}
			if (inScene && c.m_Awoken)
			{
				Call(c, "OnDestroy");
			}
			StopCoroutines(c, null);
			c.m_Destroyed = true;
		}

		/// <summary>
		/// Runs one frame of the player loop, deltaTime real seconds long.
		/// </summary>
		public static void Frame(float deltaTime)
		{
			Time.BeginFrame(deltaTime);
			sm_FixedTimeAccumulator += Time.deltaTime;
			int steps = 0;
			// At most eight fixed steps run per frame, and any time left over stays in the
			// accumulator for later frames. Unity instead limits the time a frame may add through
			// Time.maximumDeltaTime.
			while (sm_FixedTimeAccumulator >= Time.fixedDeltaTime && steps++ < 8)
			{
				sm_FixedTimeAccumulator -= Time.fixedDeltaTime;
				float frameDelta = Time.deltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				RunAll("FixedUpdate", false);
				Physics2D.Step(Time.fixedDeltaTime);
				Time.deltaTime = frameDelta;
			}
			RunAll("Start", true);
			RunAll("Update", false);
			foreach (Coroutine co in sm_Coroutines.ToArray())
			{
				bool waiting = (co.m_Waiting != null && !co.m_Waiting.m_Done) || Time.time < co.m_ResumeTime;
				if (!co.m_Done && !waiting && co.m_LastFrame != Time.frameCount)
				{
					Step(co);
				}
			}
			sm_Coroutines.RemoveAll(co => co.m_Done);
			RunAll("LateUpdate", false);
			foreach (KeyValuePair<float, Object> timed in sm_TimedDestroys.ToArray())
			{
				if (timed.Key <= Time.time)
				{
					sm_TimedDestroys.Remove(timed);
					Destroy(timed.Value, 0f);
				}
			}
			while (sm_DestroyQueue.Count > 0)
			{
				Object obj = sm_DestroyQueue[0];
				sm_DestroyQueue.RemoveAt(0);
				DestroyNow(obj);
			}
			sm_Components.RemoveAll(c => c.m_Destroyed);
			Input.EndFrame();
		}

		private static void RunAll(string message, bool starting)
		{
			foreach (Component c in sm_Components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.m_Started == starting || !Object.IsAlive(b) || !IsLive(b) || !b.gameObject.InScene)
				{
					continue;
				}
				b.m_Started = true;
				Call(b, message);
			}
		}
	}
}
