// Stand-in for Unity's UnityEngine: Debug, Application, Time, Input, KeyCode, Random, LogType, inspector attributes
// and the blank asset types (Material, Mesh, Sprite). Input keys are those the host says are held.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		public static void Log(object message) => Write(message?.ToString() ?? "Null", Environment.StackTrace, LogType.Log);
		public static void LogError(object message) => Write(message?.ToString() ?? "Null", Environment.StackTrace, LogType.Error);
		public static void LogException(Exception exception) =>
			Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);

		static void Write(string message, string stackTrace, LogType type)
		{
			Console.WriteLine(type == LogType.Exception ? message + "\n" + stackTrace : message);
			Application.Raise(message, stackTrace, type);
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceivedThreaded;
		static readonly CancellationTokenSource exitSource = new();

		/// <summary>
		/// Always false, as in a built player; Unity gives true when running in the editor.
		/// </summary>
		public static bool isEditor => false;
		/// <summary>
		/// This stub never applies it, whereas Unity limits the frame rate to it.
		/// </summary>
		public static int targetFrameRate = -1;
		public static CancellationToken exitCancellationToken => exitSource.Token;

		internal static void Raise(string message, string stackTrace, LogType type) =>
			logMessageReceivedThreaded?.Invoke(message, stackTrace, type);

		/// <summary>
		/// Unlike Unity's Quit, this only cancels exitCancellationToken; the process keeps running
		/// until its caller returns.
		/// </summary>
		public static void Quit() => exitSource.Cancel();
	}

	public static class Time
	{
		static float _deltaTime, _time;
		internal static bool inFixedStep;
		public static float fixedDeltaTime = 0.02f;
		public static float deltaTime { get => inFixedStep ? fixedDeltaTime : _deltaTime; internal set => _deltaTime = value; }
		public static float time { get => inFixedStep ? fixedTime : _time; internal set => _time = value; }
		public static float fixedTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Input
	{
		static HashSet<KeyCode> held = new(), down = new();
		public static Vector2 mouseScrollDelta;
		// Host: the mouse's movement this frame, given as the axes "Mouse X" (right is positive) and "Mouse Y" (up is positive)
		public static Vector2 mouseMovement;

		// Host: the keys held from now on. A key not held before counts as pressed down this frame.
		public static void SetHeld(IEnumerable<KeyCode> keys)
		{
			var now = new HashSet<KeyCode>(keys);
			foreach (var k in now) if (!held.Contains(k)) down.Add(k);
			held = now;
		}

		internal static void EndFrame()
		{
			down.Clear();
			mouseScrollDelta = mouseMovement = default;
		}

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		/// <summary>
		/// Only the two mouse axes exist here, read straight from mouseMovement; Unity's default
		/// input settings also define axes such as Horizontal and Vertical.
		/// </summary>
		public static float GetAxis(string axisName) => axisName == "Mouse X" ? mouseMovement.x : axisName == "Mouse Y" ? mouseMovement.y
			: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330,
	}

	public static class Random
	{
		static readonly System.Random rng = new();
		public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * rng.NextSingle();
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

	public class Material : Object { }
	public class Mesh : Object { }
	public class Sprite : Object { }
}
