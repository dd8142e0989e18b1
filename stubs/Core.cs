// Stand-in for the UnityEngine core (Unity can't run here): Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, the lifecycle and frame loop (Engine), coroutines, Invoke, SendMessage,
// Time, Input, Screen, Application, PlayerPrefs, Debug and the inspector attributes.
// Script order: components run in the order they were created (AddComponent / Instantiate order),
// each phase over all components: FixedUpdate (+ physics) steps, OnMouseDown, Start, Update, Invoke,
// coroutines (yield null / WaitForSeconds / AsyncOperation), stand-in components (animation, particles),
// LateUpdate, WaitForEndOfFrame, then destroys and scene loads take effect at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	// The keyboard's keys with Unity's names and values: digits, letters, arrows, function keys.
	public enum KeyCode
	{
		None = 0, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15
	}

	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	/// <summary>
	/// The bounds are dropped here; Unity's RangeAttribute keeps them in its min and max fields for
	/// the inspector.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

	public class Object
	{
		internal bool destroyed;
		internal bool destroyQueued;
		static int nextId = 1;
		readonly int instanceId = nextId++;
		string objName = "";
		public virtual string name { get { return objName; } set { objName = value; } }

		public int GetInstanceID() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
		public override int GetHashCode() { return instanceId; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		protected internal virtual Object EngineClone() { var c = (Object)MemberwiseClone(); c.name = name + "(Clone)"; return c; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.QueueDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Marks the root of whatever hierarchy holds the target, even when the target is a
			// child; Unity applies DontDestroyOnLoad only to a root object or a component on one,
			// and warns otherwise.
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
		}

		public static Object Instantiate(Object original) { return Engine.Clone(original, null, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent) { return Engine.Clone(original, parent, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
	}

	public class Component : Object
	{
		internal GameObject go;
		internal int order;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public override string name { get { return go == null ? base.name : go.name; } set { if (go != null) go.name = value; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }

		// Stand-in components (animation, particles, audio ...) hook into the frame loop here.
		protected internal virtual void EngineInit() { }
		protected internal virtual void EngineUpdate() { }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (go != null && go.InScene && go.activeInHierarchy) Engine.EnabledChanged(this, value);
			}
		}
		public bool isActiveAndEnabled { get { return isEnabled && go != null && go.activeInHierarchy; } }
	}

	public class YieldInstruction { }
	public class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal object waitingOn;
		internal float resumeTime;
		internal bool done;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnableCalled;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }
		public static void print(object message) { Debug.Log(message); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool isPrefab;
		internal bool dontDestroy;
		/// <summary>
		/// Any int is accepted here; Unity allows only layers 0 to 31 and reports an error for
		/// others.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string is accepted here; Unity throws when a tag that is not defined in the
		/// project's tag list is assigned.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			Engine.AddComponentRaw(this, typeof(Transform));
			Engine.Register(this);
		}
		public GameObject(string name, params Type[] components) : this(name, components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform))
		{
			Engine.Register(this);
			foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}
		internal GameObject(string name, Type transformType)
		{
			this.name = name;
			Engine.AddComponentRaw(this, transformType);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) if (!t.go.activeSelfFlag) return false;
				return !destroyed;
			}
		}
		internal bool InScene
		{
			get { Transform r = transform.root; return !destroyed && !r.go.isPrefab && Engine.IsRegistered(r.go); }
		}

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			bool wasActive = activeInHierarchy;
			activeSelfFlag = value;
			if (InScene && wasActive != activeInHierarchy && !Engine.loadingScene) Engine.ActivationChanged(this, !wasActive);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			var c = Engine.AddComponentRaw(this, type);
			Engine.FillSerializedDefaults(c);
			c.EngineInit();
			if (InScene && activeInHierarchy && !Engine.loadingScene) Engine.AwakeAndEnable(c);
			return c;
		}

		public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default(T); }
		public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			foreach (var c in g.components) if (c is T t) list.Add(t);
			foreach (Transform ch in g.transform.children.ToArray()) Collect(ch.go, includeInactive, list);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (!t.go.activeInHierarchy) continue;
				T c = t.go.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
				foreach (var c in components.ToArray())
					if (c is MonoBehaviour mb && !mb.destroyed) received |= Engine.CallMessage(mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (var g in Engine.SceneObjects())
			{
				if (!g.activeInHierarchy) continue;
				if (name.Contains("/"))
				{
					string path = name.TrimStart('/');
					int i = path.IndexOf('/');
					if (g.transform.parent == null && g.name == path.Substring(0, i))
					{
						Transform t = g.transform.Find(path.Substring(i + 1));
						if (t != null && t.go.activeInHierarchy) return t.go;
					}
				}
				else if (g.name == name) return g;
			}
			return null;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		/// <summary>
		/// Internal here, while Unity's Transform.lossyScale is public.
		/// </summary>
		internal Vector3 lossyScale
		{
			get
			{
				Vector3 s = localScl;
				for (Transform p = parentT; p != null; p = p.parentT) s = Vector3.Scale(s, p.localScl);
				return s;
			}
		}
		public Vector3 position
		{
			get { return parentT == null ? localPos : parentT.TransformPoint(localPos); }
			set { localPos = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentT == null ? localRot : parentT.rotation * localRot; }
			set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		/// <summary>
		/// Read-only here; Unity's eulerAngles can also be set.
		/// </summary>
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		/// <summary>
		/// Scales the point by lossyScale, then rotates and offsets it. This equals Unity's matrix
		/// result unless an ancestor with non-uniform scale holds a rotated transform below it;
		/// there Unity's product of full matrices gives a skewed result instead.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 l = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : l.x / s.x, s.y == 0 ? 0 : l.y / s.y, s.z == 0 ? 0 : l.z / s.z);
		}

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == this) return;
			bool wasActive = go.activeInHierarchy, wasInScene = go.InScene;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
			Engine.ParentChanged(go, p == null);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
			}
			bool nowInScene = go.InScene, nowActive = go.activeInHierarchy;
			if (Engine.loadingScene) return;
			if (nowInScene && (!wasInScene || wasActive != nowActive)) Engine.ActivationChanged(go, nowActive);
			else if (wasInScene && !nowInScene && wasActive) Engine.ActivationChanged(go, false);
		}
		public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null, true); }

		public Transform Find(string path)
		{
			string[] parts = path.Split('/');
			Transform t = this;
			foreach (var part in parts)
			{
				Transform next = null;
				foreach (var c in t.children) if (c.go.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get { return Engine.inFixedStep ? fixedDeltaTime : scaledDelta; } }
		internal static float scaledDelta;
		public static float unscaledDeltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		/// <summary>
		/// Internal here; Unity's Time.frameCount is public.
		/// </summary>
		internal static int frameCount { get; set; }
		static float scale = 1f;
		public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
		internal static void Reset() { time = 0; scaledDelta = 0; unscaledDeltaTime = 0; unscaledTime = 0; frameCount = 0; scale = 1f; fixedDeltaTime = 0.02f; }
	}

	public struct Touch
	{
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	// Input as the host feeds it each frame: one pointer (finger and simulated mouse, as on a phone) and key presses.
	public static class Input
	{
		static Vector3 pointer;
		static Vector3 lastPointer;
		static bool down, wasDown;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static Vector2 scroll;

		public static Vector3 mousePosition { get { return pointer; } }
		/// <summary>
		/// Always zero here, because scroll is only ever cleared; Unity reports the wheel's
		/// movement this frame.
		/// </summary>
		public static Vector2 mouseScrollDelta { get { return scroll; } }
		/// <summary>
		/// Only button 0 can read as pressed here; Unity also reports the right and middle buttons,
		/// 1 and 2.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && down; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down && !wasDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && !down && wasDown; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static Touch[] touches
		{
			get
			{
				if (!down && !wasDown) return new Touch[0];
				TouchPhase phase = !wasDown ? TouchPhase.Began : !down ? TouchPhase.Ended : pointer != lastPointer ? TouchPhase.Moved : TouchPhase.Stationary;
				return new[] { new Touch { position = pointer, deltaPosition = pointer - lastPointer, phase = phase } };
			}
		}

		// Host side: where the finger is and whether it touches the screen this frame; keys pressed this frame.
		public static void SetPointer(Vector2 position, bool pressed) { pointer = position; down = pressed; }
		public static void PressKey(KeyCode key) { keysDown.Add(key); }
		internal static void EndFrame() { wasDown = down; lastPointer = pointer; keysDown.Clear(); scroll = Vector2.zero; }
		internal static void Reset() { pointer = lastPointer = Vector3.zero; down = wasDown = false; keysDown.Clear(); }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 720 by 1280 unless assigned; Unity's Screen.width and height are read-only and
		/// give the real window or display size.
		/// </summary>
		public static int width = 720;
		public static int height = 1280;
	}

	public static class Application
	{
		/// <summary>
		/// Both paths are the working directory and can be assigned here; Unity's dataPath and
		/// persistentDataPath are read-only and point to different folders.
		/// </summary>
		public static string dataPath = Directory.GetCurrentDirectory();
		public static string persistentDataPath = Directory.GetCurrentDirectory();
		/// <summary>
		/// Always Android here; Unity reports the platform the player actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>
		/// Nothing in this file reads it; in Unity it limits the frame rate.
		/// </summary>
		public static int targetFrameRate = -1;
		public static readonly List<string> openedURLs = new List<string>();
		/// <summary>
		/// Records and logs the address without opening anything, unlike Unity, which hands it to
		/// the system's browser or handler.
		/// </summary>
		public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("OpenURL " + url); }
	}

	// Kept in a file under persistentDataPath, written at each change.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }
		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = new Dictionary<string, string>();
					if (File.Exists(loadedFrom))
						foreach (var line in File.ReadAllLines(loadedFrom))
						{
							int i = line.IndexOf('=');
							if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
						}
				}
				return values;
			}
		}
		static void Write()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllLines(FilePath, Values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
		}
		static void Set(string key, string value) { Values[key] = value; Write(); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		/// <summary>
		/// Every value is stored as text, so a key written with SetString or SetFloat reads back
		/// here as an int whenever the text parses. Unity keeps each key's type and gives the
		/// default on a mismatch.
		/// </summary>
		public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) && int.TryParse(v, out int r) ? r : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			return Values.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float r) ? r : defaultValue;
		}
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value.ToString()); }
		public static void SetFloat(string key, float value) { Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Write(); }
		public static void DeleteAll() { Values.Clear(); Write(); }
	}

	public class WWW
	{
		public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
	}

	public static class Debug
	{
		public static bool quiet;
		public static void Log(object message) { if (!quiet) Console.WriteLine(message); }
		public static void LogError(object message) { if (!quiet) Console.Error.WriteLine("ERROR: " + message); }
	}

	// The frame loop and object bookkeeping. The host calls Engine.Step(dt) once per frame.
	public static class Engine
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly HashSet<GameObject> registered = new HashSet<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		class InvokeItem { public MonoBehaviour target; public string method; public float time; }
		static readonly List<InvokeItem> invokes = new List<InvokeItem>();
		class DestroyItem { public Object obj; public float time; }
		static readonly List<DestroyItem> destroys = new List<DestroyItem>();
		static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
		static int nextOrder;
		static float fixedAccumulator;
		internal static bool inFixedStep;
		public static bool InFrame { get; private set; }
		internal static readonly List<Action> endOfFrame = new List<Action>();
		// The host's UI clicks run in the next frame's input phase, as the event system delivers them.
		static readonly List<Action> uiEvents = new List<Action>();
		public static void QueueUIEvent(Action click) { uiEvents.Add(click); }

		// Drops every object and all engine state (tests start from here). The objects are destroyed
		// first, as quitting does, so scripts' OnDestroy takes them out of the game's static lists.
		public static void Reset()
		{
			// As quitting does: scripts' OnDestroy runs (a script's error there does not stop the reset).
			bool throwing = ThrowScriptErrors;
			ThrowScriptErrors = false;
			foreach (var r in roots.ToArray()) DestroyNow(r);
			ThrowScriptErrors = throwing;
			foreach (var g in registered) g.destroyed = true;
			foreach (var c in components) c.destroyed = true;
			roots.Clear(); registered.Clear(); components.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); endOfFrame.Clear(); uiEvents.Clear();
			fixedAccumulator = 0; Time.Reset(); Input.Reset(); Physics.Reset();
		}

		// Makes a prefab: an object outside the scene until Instantiate copies it.
		public static GameObject Prefab(string name)
		{
			var g = new GameObject(name, typeof(Transform)) { isPrefab = true };
			return g;
		}

		internal static void Register(GameObject g) { if (registered.Add(g) && g.transform.parent == null) roots.Add(g); }
		internal static bool IsRegistered(GameObject g) { return registered.Contains(g); }
		internal static void ParentChanged(GameObject g, bool nowRoot)
		{
			if (!registered.Contains(g))
			{
				// a child of a scene object joins the scene
				if (!nowRoot && g.transform.root.go != g && registered.Contains(g.transform.root.go) && !g.isPrefab) registered.Add(g);
				return;
			}
			if (nowRoot) { if (!roots.Contains(g)) roots.Add(g); }
			else roots.Remove(g);
		}
		internal static IEnumerable<GameObject> SceneObjects()
		{
			var result = new List<GameObject>();
			foreach (var r in roots.ToArray()) if (!r.destroyed && !r.isPrefab) AddTree(r, result);
			return result;
		}
		static void AddTree(GameObject g, List<GameObject> list) { list.Add(g); foreach (var c in g.transform.children) AddTree(c.go, list); }
		internal static IEnumerable<Component> SceneComponents() { return components.Where(c => !c.destroyed && c.go.InScene).ToArray(); }
		public static IEnumerable<GameObject> RootObjects { get { return roots.Where(r => !r.destroyed).ToArray(); } }

		internal static Component AddComponentRaw(GameObject g, Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = g;
			c.order = nextOrder++;
			g.components.Add(c);
			components.Add(c);
			return c;
		}

		internal static MethodInfo Method(Type type, string name)
		{
			if (methodCache.TryGetValue((type, name), out var m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
				if (m != null) break;
			}
			methodCache[(type, name)] = m;
			return m;
		}

		internal static object Call(MonoBehaviour mb, string name, object arg = null)
		{
			var m = Method(mb.GetType(), name);
			if (m == null) return null;
			try
			{
				object r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
				if (r is IEnumerator e) return StartCoroutine(mb, e);
				return r;
			}
			catch (TargetInvocationException ex)
			{
				var inner = ex.InnerException;
				Debug.LogError(inner.GetType().Name + ": " + inner.Message + " in " + mb.GetType().Name + "." + name + "\n" + inner.StackTrace);
				if (ThrowScriptErrors) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(inner).Throw();
				return null;
			}
		}
		// Tests set this to see a script's exception instead of Unity's log-and-go-on.
		public static bool ThrowScriptErrors;

		internal static bool CallMessage(MonoBehaviour mb, string name, object arg)
		{
			var m = Method(mb.GetType(), name);
			if (m == null) return false;
			var ps = m.GetParameters();
			if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) arg = Convert.ChangeType(arg, ps[0].ParameterType);
			Call(mb, name, arg);
			return true;
		}

		internal static void AwakeAndEnable(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
				if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.go.activeInHierarchy) { mb.onEnableCalled = true; Call(mb, "OnEnable"); }
			}
		}
		internal static void EnabledChanged(Behaviour b, bool value)
		{
			if (!(b is MonoBehaviour mb)) return;
			if (value) AwakeAndEnable(mb);
			else if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
		}
		internal static void ActivationChanged(GameObject g, bool active)
		{
			var list = new List<Component>(g.components);
			foreach (var ch in g.transform.children.ToArray()) CollectActivated(ch.go, list);
			foreach (var c in list)
			{
				if (c.destroyed) continue;
				if (active) AwakeAndEnable(c);
				else if (c is MonoBehaviour mb)
				{
					StopCoroutines(mb);
					if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
				}
			}
		}
		static void CollectActivated(GameObject g, List<Component> list)
		{
			if (!g.activeSelfFlag) return;
			list.AddRange(g.components);
			foreach (var ch in g.transform.children.ToArray()) CollectActivated(ch.go, list);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			var co = new Coroutine { owner = mb };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}
		internal static void StopCoroutines(MonoBehaviour mb) { foreach (var c in coroutines) if (c.owner == (object)mb) c.done = true; }

		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; return; }
				var e = co.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex)
				{
					co.done = true;
					Debug.LogError(ex.GetType().Name + ": " + ex.Message + " in coroutine of " + co.owner.GetType().Name + "\n" + ex.StackTrace);
					if (ThrowScriptErrors) throw;
					return;
				}
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) { co.done = true; return; }
					continue;
				}
				object y = e.Current;
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.waitingOn = y;
				if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
				return;
			}
		}

		static void RunCoroutines(bool endOfFrameOnly)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				object w = co.waitingOn;
				bool ready;
				if (w is WaitForEndOfFrame) ready = endOfFrameOnly;
				else if (endOfFrameOnly) ready = false;
				else if (w is WaitForSeconds) ready = Time.time >= co.resumeTime;
				else if (w is Coroutine other) ready = other.done;
				else if (w is AsyncOperation op) ready = op.isDone;
				else ready = true;
				if (ready) { co.waitingOn = null; Advance(co); }
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float delay) { invokes.Add(new InvokeItem { target = mb, method = method, time = Time.time + delay }); }

		internal static void QueueDestroy(Object obj, float t)
		{
			if (t <= 0f) { if (obj.destroyQueued) return; obj.destroyQueued = true; }
			destroys.Add(new DestroyItem { obj = obj, time = Time.time + t });
			if (!InFrame && t <= 0f) ProcessDestroys();
		}
		static void ProcessDestroys()
		{
			var due = destroys.Where(d => d.time <= Time.time + 1e-6f).ToList();
			destroys.RemoveAll(d => due.Contains(d));
			foreach (var d in due) if (!d.obj.destroyed) DestroyNow(d.obj);
		}
		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject g)
			{
				var all = new List<GameObject>();
				AddTree(g, all);
				bool inScene = g.InScene;
				bool active = g.activeInHierarchy;
				if (inScene && active) ActivationChanged(g, false);
				foreach (var x in all)
					foreach (var c in x.components)
					{
						if (inScene && c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
						c.destroyed = true;
					}
				foreach (var x in all) { x.destroyed = true; registered.Remove(x); }
				if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
				roots.Remove(g);
				components.RemoveAll(c => c.destroyed);
			}
			else if (obj is Component c)
			{
				// Destroying a Transform is silently ignored here; Unity also refuses, but logs an
				// error.
				if (c is Transform) return;
				if (c is MonoBehaviour mb && c.go.InScene)
				{
					StopCoroutines(mb);
					if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
					if (mb.awoken) Call(mb, "OnDestroy");
				}
				c.destroyed = true;
				c.go.components.Remove(c);
				components.Remove(c);
			}
			else obj.destroyed = true;
		}

		// Unity's serializer: null arrays, lists and [Serializable] class fields start empty.
		internal static void FillSerializedDefaults(object o, int depth = 0)
		{
			// Nested [Serializable] classes are filled at most six levels deep here; Unity's
			// serializer stops at ten.
			if (depth > 6) return;
			foreach (var f in SerializedFields(o.GetType(), o is Component c && IsStub(c.GetType())))
			{
				if (f.GetValue(o) != null) continue;
				Type ft = f.FieldType;
				object v = null;
				if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
				else if (IsSerializableClass(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
				{
					v = Activator.CreateInstance(ft);
					FillSerializedDefaults(v, depth + 1);
				}
				if (v != null) f.SetValue(o, v);
			}
		}
		static bool IsStub(Type t) { return t.Assembly == typeof(Engine).Assembly; }
		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string)
				&& t.GetCustomAttribute<SerializableAttribute>(false) != null && !t.IsGenericTypeDefinition && t.Namespace?.StartsWith("System") != true;
		}
		static readonly Dictionary<(Type, bool), FieldInfo[]> fieldCache = new Dictionary<(Type, bool), FieldInfo[]>();
		static FieldInfo[] SerializedFields(Type type, bool all)
		{
			if (fieldCache.TryGetValue((type, all), out var fs)) return fs;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (!all && IsStub(t)) break;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					if (!all && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					list.Add(f);
				}
			}
			fs = list.ToArray();
			fieldCache[(type, all)] = fs;
			return fs;
		}

		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.go;
			if (src == null) return original.EngineClone();
			var map = new Dictionary<Object, Object>();
			var copy = CopyTree(src, map);
			copy.name = src.name + "(Clone)";
			foreach (var kv in map)
				if (kv.Key is Component oc) CopyFields(oc, (Component)kv.Value, map);
			Transform t = copy.transform;
			if (parent != null)
			{
				t.parentT = parent; parent.children.Add(t);
				if (placed) { t.position = position; t.rotation = rotation; }
				else { t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; }
			}
			else
			{
				t.localPosition = placed ? position : src.transform.position;
				t.localRotation = placed ? rotation : src.transform.rotation;
			}
			var tree = new List<GameObject>();
			AddTree(copy, tree);
			bool inScene = parent == null || parent.go.InScene;
			if (inScene) foreach (var g in tree) registered.Add(g);
			if (inScene && parent == null) roots.Add(copy);
			var comps = tree.SelectMany(g => g.components).ToList();
			foreach (var c in comps) { FillSerializedDefaults(c); c.EngineInit(); }
			if (inScene && !loadingScene) foreach (var g in tree) if (g.activeInHierarchy) foreach (var c in g.components.ToArray()) if (!c.destroyed) AwakeAndEnable(c);
			return original is GameObject ? (Object)copy : map[original];
		}
		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name, src.transform.GetType()) { layer = src.layer, tag = src.tag, activeSelfFlag = src.activeSelfFlag };
			map[src] = g;
			map[src.transform] = g.transform;
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localRotation = src.transform.localRotation;
			g.transform.localScale = src.transform.localScale;
			foreach (var c in src.components)
				if (!(c is Transform)) map[c] = AddComponentRaw(g, c.GetType());
			foreach (var ch in src.transform.children)
			{
				var cg = CopyTree(ch.go, map);
				cg.transform.parentT = g.transform;
				g.transform.children.Add(cg.transform);
			}
			return g;
		}
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			bool stub = IsStub(from.GetType());
			if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
			foreach (var f in SerializedFields(from.GetType(), stub))
			{
				if (f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Transform)) continue;
				if (f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(Behaviour)) continue;
				if (CopyValue(f.GetValue(from), map, 0, out object v)) f.SetValue(to, v);
			}
		}
		static bool CopyValue(object v, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = v;
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return true;
			if (v is Object o) { result = map.TryGetValue(o, out var n) ? n : o; return true; }
			if (v is Delegate) return true;
			Type t = v.GetType();
			if (t.IsValueType) return true;
			if (v is Array arr)
			{
				var na = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) { CopyValue(arr.GetValue(i), map, depth + 1, out object e); na.SetValue(e, i); }
				result = na; return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var x in (IList)v) { CopyValue(x, map, depth + 1, out object e); nl.Add(e); }
				result = nl; return true;
			}
			if (IsSerializableClass(t) && depth < 8)
			{
				object n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						object fv = f.GetValue(v);
						if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && CopyValue(fv, map, depth + 1, out object e)) f.SetValue(n, e);
						else f.SetValue(n, fv);
					}
				result = n; return true;
			}
			return false;
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			return components.OfType<MonoBehaviour>().Where(m => !m.destroyed && m.go.InScene && m.isActiveAndEnabled).ToArray();
		}
		static void Broadcast(string name)
		{
			foreach (var mb in Live())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled && Method(mb.GetType(), name) != null) Call(mb, name);
		}
		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				var pending = Live().Where(m => !m.started && m.awoken).ToList();
				if (pending.Count == 0) return;
				foreach (var mb in pending)
					if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled) { mb.started = true; Call(mb, "Start"); }
			}
		}

		// While a scene is built its objects are made without Awake/OnEnable; at the end they run for every
		// active object, as when Unity loads a scene.
		internal static bool loadingScene;
		internal static void LoadScene(Action build)
		{
			bool outer = !loadingScene;
			loadingScene = true;
			try { build(); }
			finally { if (outer) loadingScene = false; }
			if (!outer) return;
			foreach (var g in SceneObjects())
				if (g.activeInHierarchy) foreach (var c in g.components.ToArray()) if (!c.destroyed && g.activeInHierarchy) AwakeAndEnable(c);
		}

		// One frame of dt seconds of real time.
		public static void Step(float dt)
		{
			InFrame = true;
			Time.frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.unscaledTime += dt;
			Time.scaledDelta = dt * Time.timeScale;
			fixedAccumulator += Time.scaledDelta;
			float frameStart = Time.time;
			// Every accumulated fixed step runs, however large dt was, and Time.deltaTime is not
			// capped either; Unity limits a frame's time, and so its catch-up fixed steps, with
			// Time.maximumDeltaTime.
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.time += Time.fixedDeltaTime;
				inFixedStep = true;
				RunStarts();
				Broadcast("FixedUpdate");
				Physics.Simulate();
				inFixedStep = false;
			}
			Time.time = frameStart + Time.scaledDelta;
			Physics.MouseEvents();
			foreach (var a in uiEvents.ToArray()) { uiEvents.Remove(a); a(); }
			RunStarts();
			Broadcast("Update");
			foreach (var inv in invokes.Where(i => i.time <= Time.time + 1e-6f).OrderBy(i => i.time).ToList())
			{
				invokes.Remove(inv);
				if (!inv.target.destroyed && inv.target.go.activeInHierarchy) Call(inv.target, inv.method);
			}
			RunCoroutines(false);
			foreach (var c in components.ToArray())
				if (!c.destroyed && !(c is MonoBehaviour) && c.go.InScene && c.go.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) c.EngineUpdate();
			Broadcast("LateUpdate");
			RunCoroutines(true);
			ProcessDestroys();
			foreach (var a in endOfFrame.ToArray()) { endOfFrame.Remove(a); a(); }
			Input.EndFrame();
			InFrame = false;
		}
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field)]
	public class FormerlySerializedAs : Attribute { public FormerlySerializedAs(string oldName) { } }
}
