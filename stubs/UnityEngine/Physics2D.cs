// Stand-in for Unity's 2D physics (Collider2D, BoxCollider2D, CircleCollider2D, Rigidbody2D, RaycastHit2D,
// Physics2D): plain, no physics engine. Colliders are world boxes (the bounds of their shape), queries test
// those boxes on a layer mask, and trigger contacts are found each frame after LateUpdate. z is ignored:
// a collider's bounds lie at z = 0 with no depth, as a 2D world has.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public enum ForceMode2D { Force = 0, Impulse = 1 }

	public class Collider2D : Behaviour {
		public bool isTrigger;
		public Vector2 offset = Vector2.zero;

		/// <summary>The Rigidbody2D the collider belongs to: the nearest one on its object or a parent.</summary>
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

		/// <summary>The world box around the shape (transform position, rotation and scale applied); an empty box
		/// at the origin while the collider is disabled or its object inactive, as in Unity.</summary>
		public Bounds bounds { get { return isActiveAndEnabled ? ShapeBounds : new Bounds(); } }
		internal virtual Bounds ShapeBounds { get { return new Bounds(Center, Vector3.zero); } }

		internal Vector3 Center { get { Vector3 c = transform.TransformPoint(offset); return new Vector3(c.x, c.y, 0); } }

		public bool OverlapPoint(Vector2 point) {
			Bounds b = bounds;
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}

		void Awake() { Physics2D.HookContacts(); }
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = Vector2.one;

		internal override Bounds ShapeBounds {
			get {
				Vector2 h = size * 0.5f;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue);
				foreach (var corner in new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(-h.x, h.y), new Vector2(h.x, h.y) }) {
					Vector3 p = transform.TransformPoint(offset + corner);
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;

		internal override Bounds ShapeBounds {
			get {
				Vector3 s = transform.lossyScale;
				float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
				return new Bounds(Center, new Vector3(r * 2, r * 2, 0));
			}
		}
	}

	/// <summary>
	/// A body moved in FixedUpdate by its velocity, gravity (unless kinematic) and the forces added.
	/// (A Behaviour here, not a plain Component as in Unity, so that the engine sends it FixedUpdate.)
	/// </summary>
	public class Rigidbody2D : Behaviour {
		public float mass = 1, inertia = 1, gravityScale = 1;
		public bool isKinematic;
		public Vector2 velocity;
		/// <summary>Degrees per second.</summary>
		public float angularVelocity;
		[NonSerialized] Vector2 force;
		[NonSerialized] float torque;

		public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force) {
			if (mode == ForceMode2D.Impulse) velocity += f / mass;
			else force += f;
		}
		public void AddTorque(float t, ForceMode2D mode = ForceMode2D.Force) {
			if (mode == ForceMode2D.Impulse) angularVelocity += t / inertia * Mathf.Rad2Deg;
			else torque += t;
		}

		void FixedUpdate() {
			float dt = Time.fixedDeltaTime;
			if (!isKinematic) {
				velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
				angularVelocity += torque / inertia * Mathf.Rad2Deg * dt;
			}
			force = Vector2.zero;
			torque = 0;
			if (velocity.x != 0 || velocity.y != 0) transform.position += (Vector3)(velocity * dt);
			if (angularVelocity != 0) transform.Rotate(0, 0, angularVelocity * dt);
		}
	}

	public struct RaycastHit2D {
		public Collider2D collider;
		public Vector2 point;
		public float distance;
		public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
	}

	public static class Physics2D {
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = ~0;
		public static Vector2 gravity = new Vector2(0, -9.81f);

		static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
		static int lastContactFrame;


		/// <summary>Enabled colliders on active scene objects.</summary>
		static List<Collider2D> ActiveColliders(int layerMask) {
			var list = new List<Collider2D>();
			foreach (GameObject g in Engine.LiveObjects()) {
				if (!g.activeInHierarchy || (layerMask & (1 << g.layer)) == 0) continue;
				foreach (var c in g.GetComponents<Collider2D>()) if (c.enabled) list.Add(c);
			}
			return list;
		}

		static bool Overlap(Bounds a, Bounds b) {
			return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
		}

		/// <summary>Distance along the ray (direction normalised) at which it enters the box; 0 when it starts inside.</summary>
		static bool RayBox(Vector2 o, Vector2 d, float maxDist, Bounds b, out float t) {
			float tmin = 0, tmax = maxDist;
			t = 0;
			for (int i = 0; i < 2; i++) {
				float oi = o[i], di = d[i], lo = b.min[i], hi = b.max[i];
				if (Math.Abs(di) < 1e-8f) {
					if (oi < lo || oi > hi) return false;
					continue;
				}
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
				tmin = Math.Max(tmin, t1);
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			t = tmin;
			return true;
		}

		/// <summary>The nearest collider on the mask that the ray meets within distance (one it starts inside counts, at 0).</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			Vector2 d = direction.normalized;
			RaycastHit2D best = new RaycastHit2D();
			foreach (var c in ActiveColliders(layerMask)) {
				float t;
				if (RayBox(origin, d, distance, c.bounds, out t) && (best.collider == null || t < best.distance))
					best = new RaycastHit2D { collider = c, distance = t, point = origin + d * t };
			}
			return best;
		}

		/// <summary>Every collider on the mask that a box of the given size, swept from origin along direction, touches; nearest first.
		/// The box is taken axis-aligned (the angle is not applied).</summary>
		public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			Vector2 d = direction.normalized;
			Vector3 half = new Vector3(Math.Abs(size.x) / 2, Math.Abs(size.y) / 2, 0);
			var hits = new List<RaycastHit2D>();
			foreach (var c in ActiveColliders(layerMask)) {
				Bounds b = c.bounds;
				b.extents += half;
				float t;
				if (RayBox(origin, d, distance, b, out t)) hits.Add(new RaycastHit2D { collider = c, distance = t, point = origin + d * t });
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		/// <summary>Every collider on the mask whose box holds the point.</summary>
		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) {
			return ActiveColliders(layerMask).Where(c => c.OverlapPoint(point)).ToArray();
		}

		// ---- trigger contacts ----
		internal static void HookContacts() {
			Engine.afterLateUpdate -= StepContacts;
			Engine.afterLateUpdate += StepContacts;
		}

		static bool Live(Collider2D c) { return c != null && c.isActiveAndEnabled; }

		/// <summary>
		/// After LateUpdate: pairs of enabled colliders that start to overlap, one of them a trigger, get
		/// OnTriggerEnter2D (each side is told of the other, on its own object and on its Rigidbody2D's);
		/// pairs that stop overlapping may meet again. Colliders of one body don't meet.
		/// </summary>
		static void StepContacts() {
			if (Time.frameCount < lastContactFrame) contacts.Clear(); // the engine was reset: a new start
			lastContactFrame = Time.frameCount;
			var cols = ActiveColliders(AllLayers);
			var boxes = cols.Select(c => c.bounds).ToArray();
			var bodies = cols.Select(c => c.attachedRigidbody).ToArray();
			var now = new List<(Collider2D, Collider2D)>();
			for (int i = 0; i < cols.Count; i++) {
				for (int j = i + 1; j < cols.Count; j++) {
					Collider2D a = cols[i], b = cols[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					if (bodies[i] != null && ReferenceEquals(bodies[i], bodies[j])) continue;
					if (!Overlap(boxes[i], boxes[j])) continue;
					now.Add(a.id < b.id ? (a, b) : (b, a));
				}
			}
			var nowSet = new HashSet<(Collider2D, Collider2D)>(now);
			contacts.RemoveWhere(p => !nowSet.Contains(p));
			foreach (var p in now) {
				if (contacts.Contains(p)) continue;
				// a script told of an earlier contact this frame may have turned one of them off
				if (!Live(p.Item1) || !Live(p.Item2)) continue;
				contacts.Add(p);
				Enter(p.Item1, p.Item2);
				Enter(p.Item2, p.Item1);
			}
		}

		static void Enter(Collider2D self, Collider2D other) {
			if (self.destroyed) return;
			GameObject g = self.gameObject;
			foreach (var mb in g.GetComponents<MonoBehaviour>()) Engine.Send(mb, "OnTriggerEnter2D", other);
			Rigidbody2D rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != g)
				foreach (var mb in rb.gameObject.GetComponents<MonoBehaviour>()) Engine.Send(mb, "OnTriggerEnter2D", other);
		}
	}
}
