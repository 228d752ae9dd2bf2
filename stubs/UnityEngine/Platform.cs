// Part of a stand-in for the Unity engine, not Unity itself: time, input, the application, the
// screen and cursor settings, and the log. The host (Host.cs) drives time and feeds input.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>Simulated time: every frame lasts the host's fixed delta time.</summary>
	public static class Time
	{
		internal const float fixedDeltaTime = 0.02f;
		public static float deltaTime { get; private set; } = 1f / 60f;
		public static float unscaledDeltaTime { get; private set; } = 1f / 60f;
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			realtimeSinceStartup += dt;
		}
		internal static void Reset(float dt) { time = realtimeSinceStartup = 0f; timeScale = 1f; deltaTime = unscaledDeltaTime = dt; }
	}

	/// <summary>Keys and mouse as the host fed them: a change fed between frames shows in the next frame.</summary>
	public static class Input
	{
		struct KeyEvent { public int frame; public KeyCode key; public bool down; }
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
		static readonly List<KeyEvent> s_Events = new List<KeyEvent>();
		static float s_Scroll, s_PendingScroll;

		public static Vector3 mousePosition { get; internal set; }
		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		/// <summary>Only the axis the game's Input Manager needs ("Mouse ScrollWheel") is set up.</summary>
		public static float GetAxis(string axisName)
		{
			if (axisName != "Mouse ScrollWheel")
				throw new ArgumentException("Input Axis " + axisName + " is not setup.");
			return s_Scroll;
		}

		/// <summary>Queues a press or release for the next frame, or for the frame after this key's last queued change.</summary>
		internal static void Feed(KeyCode key, bool down)
		{
			if (key == KeyCode.None)
				return;
			int frame = Engine.s_Frame + 1;
			foreach (KeyEvent e in s_Events)
				if (e.key == key && e.frame >= frame)
					frame = e.frame + 1;
			s_Events.Add(new KeyEvent { frame = frame, key = key, down = down });
		}
		internal static void Scroll(float amount) { s_PendingScroll += amount; }

		internal static void NextFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			s_Scroll = s_PendingScroll;
			s_PendingScroll = 0f;
			foreach (KeyEvent e in s_Events.ToArray())
			{
				if (e.frame > Engine.s_Frame)
					continue;
				s_Events.Remove(e);
				if (e.down ? s_Held.Add(e.key) : s_Held.Remove(e.key))
					(e.down ? s_Down : s_Up).Add(e.key);
			}
		}
		internal static void Reset() { s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Events.Clear(); s_Scroll = s_PendingScroll = 0f; mousePosition = Vector3.zero; }
	}

	public static class Application
	{
		/// <summary>The folder named by ECHOES_DATA_PATH, else "EchoesData" under the current folder.</summary>
		public static string dataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("ECHOES_DATA_PATH");
				return (string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "EchoesData") : path).Replace('\\', '/');
			}
		}
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>Ends the host's frame loop.</summary>
		public static void Quit() { Engine.s_Quit = true; }
	}

	/// <summary>As Unity's player does, keeps the size and mode between starts: each change is
	/// written to a file under Application.dataPath, which the next start reads (Host.Start).</summary>
	public static class Screen
	{
		static bool s_FullScreen = true;
		static string file { get { return Path.Combine(Application.dataPath, "Screen.txt"); } }

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get { return s_FullScreen; } set { s_FullScreen = value; Keep(); } }
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; s_FullScreen = fullscreen; Keep(); }

		static void Keep()
		{
			Directory.CreateDirectory(Application.dataPath);
			File.WriteAllText(file, width + " " + height + " " + s_FullScreen);
		}

		/// <summary>The default, 1920x1080 fullscreen; nothing is written.</summary>
		internal static void Reset() { width = 1920; height = 1080; s_FullScreen = true; }

		/// <summary>What the last start in this data path kept, else the default.</summary>
		internal static void Load()
		{
			Reset();
			if (!File.Exists(file))
				return;
			string[] kept = File.ReadAllText(file).Split(' ');
			width = int.Parse(kept[0]);
			height = int.Parse(kept[1]);
			s_FullScreen = bool.Parse(kept[2]);
		}
	}

	public enum CursorLockMode { None, Locked, Confined }
	public enum CursorMode { Auto, ForceSoftware }

	public static class Cursor
	{
		internal static Texture2D s_Texture;
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { s_Texture = texture; }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	/// <summary>Writes to the console; errors and exceptions are also kept for the host (Host.errors).</summary>
	public static class Debug
	{
		internal static readonly List<string> s_Errors = new List<string>();
		public static void Log(object message) { Console.WriteLine(message ?? "Null"); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + (message ?? "Null")); }
		public static void LogError(object message) { s_Errors.Add((message ?? "Null").ToString()); Console.WriteLine("Error: " + (message ?? "Null")); }
		public static void LogException(Exception exception) { s_Errors.Add(exception.ToString()); Console.WriteLine("Exception: " + exception); }
	}
}
