// Stand-in for Unity's UnityEngine physics queries: Ray, RaycastHit, LayerMask, Collider, BoxCollider,
// SphereCollider, Rigidbody (data only, no simulation) and Physics.Raycast / OverlapSphere, tested exactly
// against every enabled collider on an active GameObject in the scene, honouring layer masks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 _direction;
		public Vector3 origin;
		public Vector3 direction { get => _direction; set => _direction = value.normalized; }
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
		public Vector3 GetPoint(float distance) => origin + _direction * distance;
		public override string ToString() => $"Origin: {origin}, Dir: {_direction}";
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		/// <summary>
		/// In this stub this is always the collider's own transform, unlike Unity, which returns
		/// the attached Rigidbody's transform when the collider has one.
		/// </summary>
		public Transform transform => collider != null ? collider.transform : null;
	}

	public struct LayerMask
	{
		int m_Mask;
		public int value { get => m_Mask; set => m_Mask = value; }
		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		// Unity's built-in layers, then fixed numbers for the names the game uses (user layers start at 8).
		static readonly string[] names = new string[32];
		static LayerMask()
		{
			names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
			names[8] = "Furniture";
		}

		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";
		public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (var n in layerNames)
			{
				int l = NameToLayer(n);
				if (l != -1) mask |= 1 << l;
			}
			return mask;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		// Ray distance along a unit direction to the surface, or false when the ray misses or starts inside.
		internal abstract bool RaycastLocal(Ray ray, float maxDistance, out float distance, out Vector3 normal);
		internal abstract bool OverlapsSphere(Vector3 position, float radius);

		protected Vector3 ScaledOffset(Vector3 local) => transform.rotation * Vector3.Scale(local, transform.lossyScale);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		// The box in its own rotated frame, in world units: origin at the box centre, axes along the box.
		void Frame(out Quaternion rot, out Vector3 centre, out Vector3 half)
		{
			rot = transform.rotation;
			var s = transform.lossyScale;
			centre = transform.position + ScaledOffset(center);
			half = Vector3.Scale(size, s) * 0.5f;
			half = new Vector3(MathF.Abs(half.x), MathF.Abs(half.y), MathF.Abs(half.z));
		}

		internal override bool RaycastLocal(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0; normal = default;
			Frame(out var rot, out var centre, out var half);
			var inv = Quaternion.Inverse(rot);
			var o = inv * (ray.origin - centre);
			var d = inv * ray.direction;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0;
			for (int i = 0; i < 3; i++)
			{
				if (MathF.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < -half[i] || o[i] > half[i]) return false;
					continue;
				}
				float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
				float s = -1;
				if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (axis < 0 || tmin < 0 || tmin > maxDistance) return false;
			var n = Vector3.zero;
			n[axis] = sign;
			distance = tmin;
			normal = rot * n;
			return true;
		}

		internal override bool OverlapsSphere(Vector3 position, float radius)
		{
			Frame(out var rot, out var centre, out var half);
			var p = Quaternion.Inverse(rot) * (position - centre);
			var closest = new Vector3(Mathf.Clamp(p.x, -half.x, half.x), Mathf.Clamp(p.y, -half.y, half.y), Mathf.Clamp(p.z, -half.z, half.z));
			return (p - closest).sqrMagnitude <= radius * radius;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		void World(out Vector3 centre, out float r)
		{
			var s = transform.lossyScale;
			centre = transform.position + ScaledOffset(center);
			r = radius * MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)));
		}

		internal override bool RaycastLocal(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0; normal = default;
			World(out var centre, out var r);
			var oc = ray.origin - centre;
			float b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r;
			if (c <= 0) return false;
			float disc = b * b - c;
			if (disc < 0) return false;
			float t = -b - MathF.Sqrt(disc);
			if (t < 0 || t > maxDistance) return false;
			distance = t;
			normal = (ray.GetPoint(t) - centre).normalized;
			return true;
		}

		internal override bool OverlapsSphere(Vector3 position, float radius)
		{
			World(out var centre, out var r);
			return (position - centre).sqrMagnitude <= (r + radius) * (r + radius);
		}
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		/// <summary>
		/// This stub reads each collider's current transform on every query, whereas in Unity a
		/// moved transform is seen by queries only after a physics sync, unless
		/// Physics.autoSyncTransforms is on.
		/// </summary>
		static IEnumerable<Collider> SceneColliders(int layerMask)
		{
			// Trigger colliders always pass here, since isTrigger is never read; Unity counts them
			// only while Physics.queriesHitTriggers is true, which is its default.
			foreach (var c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0)
					yield return c;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
			int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			bool any = false;
			foreach (var c in SceneColliders(layerMask))
			{
				if (!c.RaycastLocal(ray, maxDistance, out var d, out var n) || (any && d >= hitInfo.distance)) continue;
				hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = c };
				any = true;
			}
			return any;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			var found = new List<Collider>();
			foreach (var c in SceneColliders(layerMask))
				if (c.OverlapsSphere(position, radius)) found.Add(c);
			return found.ToArray();
		}
	}
}
