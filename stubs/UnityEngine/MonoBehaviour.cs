// Stand-in for Unity's UnityEngine: Behaviour, MonoBehaviour and its life cycle (messages found by name through
// reflection, private ones too), and PlayerLoop, the host's entry point that runs one Unity frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (!(this is MonoBehaviour mb) || !mb.awoken || destroyed || !gameObject.inScene || !gameObject.activeInHierarchy) return;
				if (value && !mb.running) { mb.running = true; mb.Send(MonoBehaviour.Msg.OnEnable); }
				else if (!value && mb.running) { mb.running = false; mb.Send(MonoBehaviour.Msg.OnDisable); }
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy }
		static readonly Dictionary<Type, MethodInfo[]> messages = new();
		internal bool awoken, started, running;

		internal void Send(Msg msg)
		{
			MethodInfo[] ms;
			var type = GetType();
			lock (messages)
				if (!messages.TryGetValue(type, out ms))
				{
					ms = new MethodInfo[8];
					for (int i = 0; i < ms.Length; i++)
						for (var t = type; t != typeof(MonoBehaviour) && ms[i] == null; t = t.BaseType)
							ms[i] = t.GetMethod(((Msg)i).ToString(),
								BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
								null, Type.EmptyTypes, null);
					messages[type] = ms;
				}
			var m = ms[(int)msg];
			if (m == null) return;
			// A message that returns IEnumerator, such as a coroutine Start, is only called here
			// and its enumerator is dropped, so its body never runs; Unity would run it as a
			// coroutine.
			try { m.Invoke(this, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
		}

		// On activation (scene object becoming active in hierarchy): Awake once, then OnEnable if enabled.
		internal void Wake()
		{
			if (!awoken)
			{
				awoken = true;
				PlayerLoop.behaviours.Add(this);
				Send(Msg.Awake);
			}
			if (_enabled && !running && !destroyed && gameObject.activeInHierarchy)
			{
				running = true;
				Send(Msg.OnEnable);
			}
		}
	}

	public static class PlayerLoop
	{
		internal static readonly List<MonoBehaviour> behaviours = new();
		internal static readonly List<Object> pendingDestroy = new();
		internal static bool inFrame;
		static float accumulator;

		public static event Action afterUpdate;

		// One Unity frame: Start, FixedUpdate steps, Update, LateUpdate, afterUpdate, deferred Destroy calls.
		public static void Frame(float deltaTime)
		{
			inFrame = true;
			try
			{
				Time.deltaTime = deltaTime;
				Time.time += deltaTime;
				behaviours.RemoveAll(b => b.destroyed);
				Run(MonoBehaviour.Msg.Start);
				accumulator += deltaTime;
				// This stub has no cap on fixed steps per frame, unlike Unity's
				// Time.maximumDeltaTime, so one long frame runs many FixedUpdate passes.
				while (accumulator >= Time.fixedDeltaTime)
				{
					accumulator -= Time.fixedDeltaTime;
					Time.fixedTime += Time.fixedDeltaTime;
					Time.inFixedStep = true;
					try { Run(MonoBehaviour.Msg.FixedUpdate); }
					finally { Time.inFixedStep = false; }
				}
				Run(MonoBehaviour.Msg.Update);
				Run(MonoBehaviour.Msg.LateUpdate);
				try { afterUpdate?.Invoke(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			finally
			{
				inFrame = false;
				var doomed = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (var o in doomed) Object.DestroyImmediate(o);
				Input.EndFrame();
				Time.frameCount++;
			}
		}

		static void Run(MonoBehaviour.Msg msg)
		{
			foreach (var b in behaviours.ToArray())
			{
				if (!b.running || b.destroyed) continue;
				if (msg == MonoBehaviour.Msg.Start)
				{
					if (b.started) continue;
					b.started = true;
				}
				else if (!b.started) continue;
				b.Send(msg);
			}
		}
	}
}
