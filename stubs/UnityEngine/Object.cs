// Stand-in for Unity's UnityEngine: Object (names, Instantiate with reference remap, Destroy, FindObjectsOfType,
// "destroyed equals null"), GameObject and Component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal int id = Interlocked.Increment(ref nextId);
		internal bool destroyed;
		string _name = "";

		public string name
		{
			get => this is Component c ? c.gameObject._name : _name;
			set { if (this is Component c) c.gameObject._name = value; else _name = value; }
		}

		public int GetInstanceID() => id;
		public override string ToString() => $"{name} ({GetType().FullName})";
		public override int GetHashCode() => id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;

		public static bool operator ==(Object a, Object b)
		{
			bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
			if (a is null || b is null) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

		// ---- Instantiate ----
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true, false, default, default);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, false, default, default);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
			(T)Clone(original, parent, worldPositionStays, false, default, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			(T)Clone(original, null, true, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
			(T)Clone(original, parent, true, true, position, rotation);

		static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (srcRoot == null)
			{
				// An Object without a GameObject, such as a ScriptableObject, gets a shallow field
				// copy here, so its lists, arrays and other reference fields stay shared with the
				// original; Unity copies their serialized data into new instances.
				var copy = (Object)original.MemberwiseClone();
				copy.id = Interlocked.Increment(ref nextId);
				copy._name = original._name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = CloneTree(srcRoot, map);
			root._name = srcRoot._name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map, FieldsOf(src.GetType()));
			Transform srcT = srcRoot.transform, t = root.transform;
			if (parent != null) t.AttachTo(parent);
			if (setPose) { t.position = pos; t.rotation = rot; }
			else if (worldStays) { t.position = srcT.position; t.rotation = srcT.rotation; }
			foreach (var o in map.Values)
				if (o is GameObject g) { g.inScene = true; GameObject.scene.Add(g); }
			if (root.activeInHierarchy) root.Activate();
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src._name, false) { activeSelf = src.activeSelf, layer = src.layer, tag = src.tag };
			map[src] = go;
			foreach (var c in src.comps)
			{
				if (c is Transform st)
				{
					var t = go.transform;
					t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
					map[st] = t;
					continue;
				}
				bool stub = c.GetType().Assembly == typeof(Object).Assembly;
				var copy = stub ? (Component)c.MemberwiseClone() : (Component)Activator.CreateInstance(c.GetType());
				copy.id = Interlocked.Increment(ref nextId);
				copy.destroyed = false;
				copy.gameObject = go;
				if (copy is Behaviour b) b._enabled = ((Behaviour)c)._enabled;
				if (copy is MonoBehaviour mb) mb.awoken = mb.started = mb.running = false;
				go.comps.Add(copy);
				map[c] = copy;
			}
			foreach (var child in src.transform.children)
				CloneTree(child.gameObject, map).transform.AttachTo(go.transform);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

		// Fields Instantiate copies: Unity's serialized fields for game types, every field for the stand-ins' own components.
		internal static FieldInfo[] FieldsOf(Type type)
		{
			lock (fieldCache)
			{
				if (fieldCache.TryGetValue(type, out var r)) return r;
				bool stub = type.Assembly == typeof(Object).Assembly;
				var list = new List<FieldInfo>();
				for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (stub || IsSerialized(f)) list.Add(f);
				return fieldCache[type] = list.ToArray();
			}
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			var t = f.FieldType;
			if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) return false;
			return !t.IsPointer && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) &&
				(!t.IsGenericType || t.GetGenericTypeDefinition() == typeof(List<>));
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, FieldInfo[] fields)
		{
			foreach (var f in fields) f.SetValue(dst, Remap(f.GetValue(src), map));
		}

		static object Remap(object v, Dictionary<object, object> map)
		{
			switch (v)
			{
				// A null field stays null in the copy here; Unity's serializer fills null arrays,
				// Lists and [Serializable] class fields with empty or new values.
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string: return v;
				case Array a:
					var arr = (Array)a.Clone();
					if (!a.GetType().GetElementType().IsPrimitive)
						for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(a.GetValue(i), map), i);
					return arr;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (var e in l) nl.Add(Remap(e, map));
					return nl;
			}
			var type = v.GetType();
			// Only classes are walked here. A [Serializable] struct is returned as it is, so
			// Object references inside it still point at the originals, whereas Unity remaps them
			// to the clones.
			if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
			{
				// Through the map, an object reached by several fields stays one shared copy;
				// Unity copies plain [Serializable] fields by value, so each field gets its own
				// copy.
				if (map.TryGetValue(v, out var done)) return done;
				var copy = RuntimeHelpers.GetUninitializedObject(type);
				map[v] = copy;
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
					CopyFields(v, copy, map, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				return copy;
			}
			return v;
		}

		// ---- Destroy ----
		public static void Destroy(Object obj)
		{
			if (obj is null || obj.destroyed) return;
			if (PlayerLoop.inFrame) PlayerLoop.pendingDestroy.Add(obj);
			else DestroyImmediate(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj is null || obj.destroyed) return;
			switch (obj)
			{
				case GameObject go:
					if (go.inScene && go.activeInHierarchy) go.Deactivate();
					go.DestroyTree();
					go.transform.AttachTo(null);
					break;
				// Destroying a Transform does nothing here; Unity also refuses, but it logs an
				// error.
				case Transform: break;
				case Component c:
					if (c is MonoBehaviour mb)
					{
						if (mb.running) { mb.running = false; mb.Send(MonoBehaviour.Msg.OnDisable); }
						if (mb.awoken) mb.Send(MonoBehaviour.Msg.OnDestroy);
					}
					c.destroyed = true;
					c.gameObject.comps.Remove(c);
					break;
				default: obj.destroyed = true; break;
			}
		}

		// ---- Find ----
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			GameObject.scene.RemoveAll(g => g.destroyed);
			var r = new List<T>();
			foreach (var g in GameObject.scene.ToArray())
			{
				if (!g.activeInHierarchy) continue;
				if (g is T gt) r.Add(gt);
				foreach (var c in g.comps) if (c is T t && !c.destroyed) r.Add(t);
			}
			return r.ToArray();
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new();
		internal readonly List<Component> comps = new();
		internal bool inScene;
		public bool activeSelf { get; internal set; } = true;
		/// <summary>
		/// This stub accepts any value; Unity reports an error for layers outside 0 to 31.
		/// </summary>
		public int layer;
		/// <summary>
		/// This stub accepts any string; Unity throws when the tag is not defined in the project.
		/// </summary>
		public string tag = "Untagged";
		public Transform transform { get; }
		public GameObject gameObject => this;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			comps.Add(transform);
			if (inScene) { this.inScene = true; scene.Add(this); }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t.parent) if (!t.gameObject.activeSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (value == activeSelf) return;
			bool was = activeInHierarchy;
			activeSelf = value;
			if (inScene) ActiveChanged(was);
		}

		internal void ActiveChanged(bool was)
		{
			bool now = activeInHierarchy;
			if (!was && now) Activate();
			else if (was && !now) Deactivate();
		}

		internal void Activate()
		{
			foreach (var c in comps.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				mb.Wake();
				if (destroyed || !activeInHierarchy) return;
			}
			foreach (var child in transform.children.ToArray())
				if (!child.gameObject.destroyed && child.gameObject.activeSelf) child.gameObject.Activate();
		}

		internal void Deactivate()
		{
			foreach (var c in comps.ToArray())
				if (c is MonoBehaviour mb && mb.running) { mb.running = false; mb.Send(MonoBehaviour.Msg.OnDisable); }
			foreach (var child in transform.children.ToArray())
				if (!child.gameObject.destroyed && child.gameObject.activeSelf) child.gameObject.Deactivate();
		}

		internal void DestroyTree()
		{
			foreach (var c in comps.ToArray())
				if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) mb.Send(MonoBehaviour.Msg.OnDestroy);
			foreach (var c in comps) c.destroyed = true;
			destroyed = true;
			foreach (var child in transform.children.ToArray())
				if (!child.gameObject.destroyed) child.gameObject.DestroyTree();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			comps.Add(c);
			if (inScene && activeInHierarchy && c is MonoBehaviour mb) mb.Wake();
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => comps.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		public T[] GetComponents<T>() => comps.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var r = new List<T>();
			Collect(r, includeInactive);
			return r.ToArray();
		}

		void Collect<T>(List<T> r, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in comps) if (c is T t && !c.destroyed) r.Add(t);
			foreach (var child in transform.children) child.gameObject.Collect(r, includeInactive);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}
}
