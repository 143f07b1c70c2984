// Stand-in for Unity's colliders, Rigidbody2D and Physics2D queries: shapes from the transform, queries against the enabled colliders, bodies moved by velocity, drag and gravity after each frame, then plain contacts (trigger and collision enter/exit messages; a dynamic body is pushed out and loses the speed into the other shape, without bounce or friction).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
		public Vector3 center { get; set; }

		/// <summary>
		/// The box is scaled but not rotated, so a rotated transform gives the same box; Unity's
		/// bounds enclose the rotated box.
		/// </summary>
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, Abs(transform.lossyScale))); } }

		static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }

		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

		// The world-space box around the shape, flat in z at the transform's depth.
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(offset), Vector3.zero); }
		}

		/// <summary>
		/// Tests the point against the bounds box, so a rotated BoxCollider2D answers for the
		/// axis-aligned box around its corners; Unity tests the shape itself.
		/// </summary>
		public virtual bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}

		protected Bounds BoundsOf(IEnumerable<Vector2> localPoints)
		{
			bool first = true;
			Bounds b = new Bounds();
			foreach (Vector2 p in localPoints)
			{
				Vector3 w = transform.TransformPoint(p + offset);
				if (first)
					b = new Bounds(w, Vector3.zero);
				else
					b.Encapsulate(w);
				first = false;
			}
			if (first)
				b = new Bounds(transform.position, Vector3.zero);
			Vector3 c = b.center;
			c.z = transform.position.z;
			b.center = c;
			return b;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		public override Bounds bounds
		{
			get
			{
				Vector2 h = size * 0.5f;
				return BoundsOf(new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) });
			}
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		public float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			}
		}

		public override Bounds bounds
		{
			get
			{
				float r = WorldRadius * 2f;
				return new Bounds(transform.TransformPoint(offset), new Vector3(r, r, 0f));
			}
		}

		public override bool OverlapPoint(Vector2 point)
		{
			return ((Vector2)transform.TransformPoint(offset) - point).magnitude <= WorldRadius;
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points { get; set; } = new Vector2[0];

		public override Bounds bounds { get { return BoundsOf(points); } }

		// Even-odd rule, in world space.
		public override bool OverlapPoint(Vector2 point)
		{
			bool inside = false;
			for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
			{
				Vector2 a = transform.TransformPoint(points[i] + offset);
				Vector2 b = transform.TransformPoint(points[j] + offset);
				if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
					inside = !inside;
			}
			return inside;
		}
	}

	public class Collision2D
	{
		public Collider2D collider { get; set; }
		public Rigidbody2D rigidbody { get; set; }
		public Vector2 relativeVelocity { get; set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public enum ForceMode2D
	{
		Force,
		Impulse
	}

	public class Rigidbody2D : Component
	{
		static bool hooked;

		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float gravityScale { get; set; } = 1f;
		public bool isKinematic { get; set; }

		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		public Rigidbody2D()
		{
			if (!hooked)
			{
				hooked = true;
				Engine.frameUpdate += StepAll;
			}
		}

		// A force acts over the current frame; an impulse changes the velocity at once.
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (isKinematic)
				return;
			// The velocity changes during this call in both modes, and a force is scaled by
			// Time.deltaTime; Unity applies a force at the next physics step, scaled by the fixed
			// time step.
			velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.deltaTime);
		}

		/// <summary>
		/// The body jumps to the point during this call; Unity moves it during the next physics
		/// step.
		/// </summary>
		public void MovePosition(Vector2 p) { position = p; }

		static void StepAll()
		{
			// Bodies advance once per rendered frame by Time.deltaTime, not at Unity's fixed time
			// step, so results depend on the frame rate.
			float dt = Time.deltaTime;
			foreach (Rigidbody2D rb in FindObjectsOfType<Rigidbody2D>())
			{
				if (rb.isKinematic || !rb.gameObject.activeInHierarchy || dt <= 0f)
					continue;
				Vector2 v = rb.velocity + Physics2D.gravity * rb.gravityScale * dt;
				v *= 1f / (1f + dt * rb.drag);
				rb.velocity = v;
				if (v != Vector2.zero)
					rb.position = rb.position + v * dt;
				if (rb.angularVelocity != 0f)
					rb.transform.rotation = Quaternion.Euler(0f, 0f, rb.angularVelocity * dt) * rb.transform.rotation;
			}
			Contacts();
		}

		// Pairs (body's collider, other collider) that touched after the last frame, lower instance id first.
		static HashSet<KeyValuePair<Collider2D, Collider2D>> touching = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

		static void Contacts()
		{
			HashSet<KeyValuePair<Collider2D, Collider2D>> now = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
			Collider2D[] all = FindObjectsOfType<Collider2D>();
			foreach (Rigidbody2D rb in FindObjectsOfType<Rigidbody2D>())
			{
				if (!rb.gameObject.activeInHierarchy)
					continue;
				foreach (Collider2D a in rb.GetComponentsInChildren<Collider2D>())
				{
					if (!a.isActiveAndEnabled || a.attachedRigidbody != rb)
						continue;
					foreach (Collider2D b in all)
					{
						Vector2 normal;
						float depth;
						if (!b.isActiveAndEnabled || b.attachedRigidbody == rb || !Overlap(a, b, out normal, out depth))
							continue;
						KeyValuePair<Collider2D, Collider2D> key = a.GetInstanceID() < b.GetInstanceID() ? new KeyValuePair<Collider2D, Collider2D>(a, b) : new KeyValuePair<Collider2D, Collider2D>(b, a);
						if (!now.Add(key))
							continue;
						bool trigger = a.isTrigger || b.isTrigger;
						Vector2 relative = rb.velocity - (b.attachedRigidbody != null ? b.attachedRigidbody.velocity : Vector2.zero);
						if (!trigger && !rb.isKinematic)
						{
							rb.position = rb.position + normal * depth;
							float vn = Vector2.Dot(rb.velocity, normal);
							if (vn < 0f)
								rb.velocity = rb.velocity - normal * vn;
						}
						// A pair that already touched after the last frame gets no message here:
						// there are no Stay callbacks, unlike Unity, which sends OnTriggerStay2D
						// and OnCollisionStay2D at each step while the contact lasts.
						if (touching.Contains(key))
							continue;
						if (trigger)
						{
							Messages.Send(a.gameObject, "OnTriggerEnter2D", b, true);
							Messages.Send(b.gameObject, "OnTriggerEnter2D", a, true);
						}
						else
						{
							Messages.Send(a.gameObject, "OnCollisionEnter2D", new Collision2D { collider = b, rigidbody = b.attachedRigidbody, relativeVelocity = relative }, true);
							Messages.Send(b.gameObject, "OnCollisionEnter2D", new Collision2D { collider = a, rigidbody = rb, relativeVelocity = -relative }, true);
						}
					}
				}
			}
			foreach (KeyValuePair<Collider2D, Collider2D> pair in touching)
			{
				if (now.Contains(pair) || !pair.Key || !pair.Value)
					continue;
				bool trigger = pair.Key.isTrigger || pair.Value.isTrigger;
				// An inactive object's scripts get no physics callbacks, as in Unity.
				if (pair.Key.gameObject.activeInHierarchy)
					Messages.Send(pair.Key.gameObject, trigger ? "OnTriggerExit2D" : "OnCollisionExit2D", trigger ? (object)pair.Value : new Collision2D { collider = pair.Value, rigidbody = pair.Value.attachedRigidbody }, true);
				if (pair.Value.gameObject.activeInHierarchy)
					Messages.Send(pair.Value.gameObject, trigger ? "OnTriggerExit2D" : "OnCollisionExit2D", trigger ? (object)pair.Key : new Collision2D { collider = pair.Key, rigidbody = pair.Key.attachedRigidbody }, true);
			}
			touching = now;
		}

		// Whether a and b overlap, with the normal (from b towards a) and depth that push a out of b; non-circles by their bounds.
		static bool Overlap(Collider2D a, Collider2D b, out Vector2 normal, out float depth)
		{
			CircleCollider2D ca = a as CircleCollider2D, cb = b as CircleCollider2D;
			Vector2 pa = a.bounds.center, pb = b.bounds.center;
			normal = Vector2.up;
			depth = 0f;
			if (ca != null && cb != null)
			{
				Vector2 d = pa - pb;
				depth = ca.WorldRadius + cb.WorldRadius - d.magnitude;
				if (d != Vector2.zero)
					normal = d.normalized;
				return depth > 0f;
			}
			if (ca != null || cb != null)
			{
				CircleCollider2D circle = ca ?? cb;
				Bounds box = (ca != null ? b : a).bounds;
				Vector2 c = circle.bounds.center;
				Vector2 q = new Vector2(Mathf.Clamp(c.x, box.min.x, box.max.x), Mathf.Clamp(c.y, box.min.y, box.max.y));
				Vector2 d = c - q;
				depth = circle.WorldRadius - d.magnitude;
				if (d != Vector2.zero)
					normal = ca != null ? d.normalized : -d.normalized;
				return depth > 0f;
			}
			Bounds ba = a.bounds, bb = b.bounds;
			float dx = Math.Min(ba.max.x, bb.max.x) - Math.Max(ba.min.x, bb.min.x);
			float dy = Math.Min(ba.max.y, bb.max.y) - Math.Max(ba.min.y, bb.min.y);
			if (dx < 0f || dy < 0f)
				return false;
			depth = Math.Min(dx, dy);
			normal = dx < dy ? new Vector2(pa.x < pb.x ? -1f : 1f, 0f) : new Vector2(0f, pa.y < pb.y ? -1f : 1f);
			return true;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; set; }
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = -1;

		public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
		public static bool queriesHitTriggers { get; set; } = true;

		static List<Collider2D> Candidates(int layerMask)
		{
			List<Collider2D> list = new List<Collider2D>();
			foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
			{
				if (!c.isActiveAndEnabled || (c.isTrigger && !queriesHitTriggers))
					continue;
				if (((1 << c.gameObject.layer) & layerMask) == 0)
					continue;
				list.Add(c);
			}
			// Nearer the camera (lower z) first when distances tie.
			list.Sort((a, b) => a.transform.position.z.CompareTo(b.transform.position.z));
			return list;
		}

		// Entry distance of the ray into the box grown by pad, or -1 when it misses within distance.
		static float Enter(Bounds b, float pad, Vector2 origin, Vector2 dir, float distance)
		{
			Vector3 min = b.min, max = b.max;
			float tMin = 0f, tMax = distance;
			for (int axis = 0; axis < 2; axis++)
			{
				float o = axis == 0 ? origin.x : origin.y;
				float d = axis == 0 ? dir.x : dir.y;
				float lo = (axis == 0 ? min.x : min.y) - pad;
				float hi = (axis == 0 ? max.x : max.y) + pad;
				if (Math.Abs(d) < 1e-12f)
				{
					if (o < lo || o > hi)
						return -1f;
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				if (t1 > t2)
				{
					float t = t1;
					t1 = t2;
					t2 = t;
				}
				tMin = Math.Max(tMin, t1);
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax)
					return -1f;
			}
			return tMin;
		}

		static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			Vector2 dir = direction.normalized;
			foreach (Collider2D c in Candidates(layerMask))
			{
				float t;
				if (dir == Vector2.zero)
					t = radius == 0f ? (c.OverlapPoint(origin) ? 0f : -1f) : Enter(c.bounds, radius, origin, dir, 0f);
				else if (radius == 0f && c.OverlapPoint(origin))
					t = 0f;
				else
					t = Enter(c.bounds, radius, origin, dir, distance);
				if (t < 0f)
					continue;
				// Every hit gets the reverse of the ray direction as its normal; Unity gives the
				// surface normal at the hit point.
				hits.Add(new RaycastHit2D
				{
					collider = c,
					point = origin + dir * t,
					distance = t,
					fraction = distance > 0f && !float.IsInfinity(distance) ? t / distance : 0f,
					normal = -dir
				});
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = Cast(origin, 0f, direction, distance, layerMask);
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, 0f, direction, distance, layerMask).ToArray();
		}

		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = Cast(origin, radius, direction, distance, layerMask);
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			foreach (Collider2D c in Candidates(layerMask))
			{
				if (c.OverlapPoint(point))
					return c;
			}
			return null;
		}

		public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			return Candidates(layerMask).FindAll(c => c.OverlapPoint(point)).ToArray();
		}

		static bool CircleTouches(Collider2D c, Vector2 p, float r)
		{
			CircleCollider2D circle = c as CircleCollider2D;
			if (circle != null)
				return ((Vector2)circle.transform.TransformPoint(circle.offset) - p).magnitude <= circle.WorldRadius + r;
			Bounds b = c.bounds;
			Vector2 q = new Vector2(Mathf.Clamp(p.x, b.min.x, b.max.x), Mathf.Clamp(p.y, b.min.y, b.max.y));
			return (q - p).magnitude <= r;
		}

		static int Fill(List<Collider2D> found, Collider2D[] results)
		{
			int n = Math.Min(found.Count, results.Length);
			for (int i = 0; i < n; i++)
				results[i] = found[i];
			return n;
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Candidates(layerMask).Find(c => CircleTouches(c, point, radius));
		}

		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
		{
			return Fill(Candidates(layerMask).FindAll(c => CircleTouches(c, point, radius)), results);
		}

		public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = DefaultRaycastLayers)
		{
			Vector2 lo = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
			Vector2 hi = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
			return Fill(Candidates(layerMask).FindAll(c =>
			{
				Bounds b = c.bounds;
				return b.min.x <= hi.x && b.max.x >= lo.x && b.min.y <= hi.y && b.max.y >= lo.y;
			}), results);
		}
	}
}
