// Stand-in for UnityEngine's Screen, Resolution, Time, Application, PlayerPrefs, SystemInfo and Debug.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen
	{
		const int DefaultWidth = 1280, DefaultHeight = 800;
		static int s_width = DefaultWidth, s_height = DefaultHeight;
		static bool s_fullScreen;

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
		public static bool fullScreen { get { return s_fullScreen; } set { s_fullScreen = value; } }
		/// <summary>
		/// Unlike Unity, whose currentResolution describes the display, this stub gives the screen
		/// size and always reports 60 Hz.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = s_width, height = s_height, refreshRate = 60 }; } }

		internal static void SetSize(int w, int h) { s_width = Math.Max(1, w); s_height = Math.Max(1, h); }
		internal static void ResetState() { s_width = DefaultWidth; s_height = DefaultHeight; s_fullScreen = false; }
	}

	public static class Time
	{
		public const float FrameTime = 1f / 60f;
		static float s_time;
		static int s_frameCount;

		public static float time { get { return s_time; } }
		public static int frameCount { get { return s_frameCount; } }

		/// <summary>
		/// Unlike Unity, where time follows the real clock, time here advances by exactly 1/60 s
		/// per frame, so at frame 30 it reads 0.5.
		/// </summary>
		internal static void AdvanceFrame() { s_frameCount++; s_time = s_frameCount * FrameTime; }
		internal static void ResetState() { s_time = 0f; s_frameCount = 0; }
	}

	public static class Application
	{
		static int s_loadedLevel;

		public static int loadedLevel { get { return s_loadedLevel; } }

		/// <summary>The reload happens at the end of the frame.</summary>
		public static void LoadLevel(int index) { Engine.PendingLevel = index; }
		public static void Quit() { Engine.PendingQuit = true; }
		public static void CancelQuit() { Engine.QuitCancelled = true; }
		/// <summary>
		/// Unlike Unity, which opens the address in a browser, this stub only prints it.
		/// </summary>
		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); Console.Out.Flush(); }

		internal static void SetLoadedLevel(int level) { s_loadedLevel = level; }
		internal static void ResetState() { s_loadedLevel = 0; }
	}

	public static class PlayerPrefs
	{
		static string s_path;
		static Dictionary<string, KeyValuePair<char, string>> s_values;

		/// <summary>
		/// Unlike Unity, which keeps prefs in its own platform storage, this stub keeps them in a
		/// tab-separated text file, taken from PLAYERPREFS_FILE or else the user's home folder.
		/// </summary>
		internal static string FilePath {
			get {
				if (s_path == null) {
					string env = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
					s_path = !string.IsNullOrEmpty(env) ? env
						: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".flowmap_playerprefs");
				}
				return s_path;
			}
			set { s_path = value; s_values = null; }
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '\\' && i + 1 < s.Length) {
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				} else sb.Append(s[i]);
			}
			return sb.ToString();
		}

		static Dictionary<string, KeyValuePair<char, string>> Values {
			get {
				if (s_values != null) return s_values;
				s_values = new Dictionary<string, KeyValuePair<char, string>>();
				try {
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath)) {
							string[] parts = line.Split('\t');
							if (parts.Length != 3 || parts[0].Length != 1) continue;
							s_values[Unescape(parts[1])] = new KeyValuePair<char, string>(parts[0][0], Unescape(parts[2]));
						}
				} catch (Exception e) {
					Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
				}
				return s_values;
			}
		}

		/// <summary>
		/// Unlike Unity, which writes prefs on Save or when the application quits, this stub
		/// rewrites the whole file on every set call.
		/// </summary>
		static void Set(string key, char type, string value) { Values[key] = new KeyValuePair<char, string>(type, value); Save(); }
		static bool TryGet(string key, char type, out string value)
		{
			KeyValuePair<char, string> v;
			if (key != null && Values.TryGetValue(key, out v) && v.Key == type) { value = v.Value; return true; }
			value = null;
			return false;
		}

		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
		public static int GetInt(string key, int defaultValue)
		{
			string s; int v;
			return TryGet(key, 'i', out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string s; return TryGet(key, 's', out s) ? s : defaultValue; }

		public static void Save()
		{
			try {
				StringBuilder sb = new StringBuilder();
				foreach (var kv in Values) sb.Append(kv.Value.Key).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
				string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
				if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
				File.WriteAllText(FilePath, sb.ToString());
			} catch (Exception e) {
				Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message);
			}
		}
	}

	public static class SystemInfo
	{
		static string s_id;

		public static int processorCount { get { return Environment.ProcessorCount; } }
		/// <summary>
		/// Unlike Unity, which reports what the device supports, this stub always answers false.
		/// </summary>
		public static bool supportsRenderTextures { get { return false; } }
		public static string deviceUniqueIdentifier {
			get {
				if (s_id != null) return s_id;
				string seed = null;
				foreach (string f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" }) {
					try { if (File.Exists(f)) { seed = File.ReadAllText(f).Trim(); break; } } catch { }
				}
				if (string.IsNullOrEmpty(seed)) seed = Environment.MachineName + "/" + Environment.UserName;
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(seed));
				s_id = Convert.ToHexString(hash).ToLowerInvariant();
				return s_id;
			}
		}
	}

	public static class Debug
	{
		static void Write(string prefix, object message)
		{
			Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
			Console.Out.Flush();
		}
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		/// <summary>
		/// The context object is ignored here, unlike Unity, which links the message to that
		/// object.
		/// </summary>
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Error: ", exception); }
		public static void LogException(Exception exception, Object context) { Write("Error: ", exception); }
	}
}
