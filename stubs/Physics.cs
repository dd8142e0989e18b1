// Stand-in for Unity's physics (no solver): Collider, BoxCollider, MeshCollider, Rigidbody, CharacterJoint,
// Collision. Each fixed step a plain overlap test of the active colliders' world bounds sends
// OnCollisionEnter / OnTriggerEnter once per new contact where one side has a Rigidbody; a Rigidbody keeps
// its velocity, kinematic flag and drag but nothing moves it. A mouse press sends OnMouseDown to the scripts of
// the nearest collider under the pointer (ray from Camera.main).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool isEnabled = true;
		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public bool isTrigger;
		/// <summary>
		/// Colliders with no shape of their own, MeshCollider included, are a unit cube around the
		/// transform here, while Unity's MeshCollider takes its bounds from sharedMesh.
		/// </summary>
		internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.one); } }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public Bounds bounds
		{
			get
			{
				Bounds lb = LocalBounds;
				Vector3 min = lb.min, max = lb.max;
				Vector3 first = transform.TransformPoint(min);
				var b = new Bounds(first, Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
				return b;
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
	}

	public class MeshCollider : Collider
	{
		public bool convex;
		public Mesh sharedMesh;
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public float drag;
	}

	public class CharacterJoint : Component
	{
		public bool enableProjection;
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { Rigidbody rb = collider.attachedRigidbody; return rb != null ? rb.gameObject : collider.gameObject; } }
		public Transform transform { get { return gameObject.transform; } }
	}

	public static class Physics
	{
		static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
		internal static void Reset() { contacts.Clear(); }

		static List<Collider> Active()
		{
			return Engine.SceneComponents().OfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();
		}

		internal static void Simulate()
		{
			var cols = Active();
			var bounds = cols.Select(c => c.bounds).ToList();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Collider a = cols[i], b = cols[j];
					Rigidbody ra = a.attachedRigidbody, rbb = b.attachedRigidbody;
					// Any pair with a Rigidbody reports, with isKinematic ignored; in Unity a
					// kinematic body gets no collision message against static or kinematic
					// colliders, though triggers still fire.
					if (ra == null && rbb == null) continue;
					if (ra != null && ra == rbb) continue;
					if (!bounds[i].Intersects(bounds[j])) continue;
					var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
					now.Add(key);
					if (contacts.Contains(key)) continue;
					Send(a, b);
					Send(b, a);
				}
			contacts.Clear();
			contacts.UnionWith(now);
		}

		static void Send(Collider self, Collider other)
		{
			if (self == null || other == null || self.gameObject == null) return;
			bool trigger = self.isTrigger || other.isTrigger;
			object arg = trigger ? (object)other : new Collision { collider = other };
			string msg = trigger ? "OnTriggerEnter" : "OnCollisionEnter";
			self.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != self.gameObject) rb.gameObject.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
		}

		internal static void MouseEvents()
		{
			if (!Input.GetMouseButtonDown(0) || Camera.main == null) return;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			Collider best = null;
			float bestDist = float.MaxValue;
			foreach (var c in Active())
				if (IntersectRay(c.bounds, ray, out float d) && d < bestDist) { bestDist = d; best = c; }
			if (best != null) best.gameObject.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		}

		static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

		static bool IntersectRay(Bounds b, Ray r, out float dist)
		{
			float tmin = 0f, tmax = float.MaxValue;
			dist = 0f;
			for (int i = 0; i < 3; i++)
			{
				float o = Axis(r.origin, i), d = Axis(r.direction, i), lo = Axis(b.min, i), hi = Axis(b.max, i);
				if (Mathf.Abs(d) < 1e-8f) { if (o < lo || o > hi) return false; continue; }
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				tmin = Mathf.Max(tmin, t1);
				tmax = Mathf.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			dist = tmin;
			return true;
		}
	}
}
