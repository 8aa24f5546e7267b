// Stand-in for the Unity engine: Time, Application, Screen, Input, PlayerPrefs, Debug and
// Resources, whose state the host sets. It is not the engine.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum KeyCode
	{
		None = 0,
		Space = 32
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Application
	{
		public static string version { get { return Host.version; } }
		public static bool isEditor { get { return Host.isEditor; } }
		public static string dataPath { get { return Host.dataPath; } }
		public static string persistentDataPath { get { return Host.persistentDataPath; } }
		public static NetworkReachability internetReachability { get { return Host.internetReachability; } }

		/// <summary>
		/// Nothing is opened: the URL is printed and kept in Host.openedURL.
		/// </summary>
		public static void OpenURL(string _url)
		{
			Host.openedURL = _url;
			Console.WriteLine("OpenURL: " + _url);
		}
	}

	public static class Screen
	{
		public static int width { get { return Host.screenWidth; } }
		public static int height { get { return Host.screenHeight; } }
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
	}

	public static class Input
	{
		public static int touchCount { get { return Host.touches.Count; } }
		public static Vector3 acceleration { get { return Host.acceleration; } }

		public static Touch GetTouch(int _index)
		{
			return Host.touches[_index];
		}

		public static bool GetKey(KeyCode _key)
		{
			return Host.keys.Contains(_key);
		}
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in this dictionary for the life of the process; Unity's PlayerPrefs are
		/// saved to persistent storage between runs.
		/// </summary>
		internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static bool HasKey(string _key) { return values.ContainsKey(_key); }
		public static void DeleteKey(string _key) { values.Remove(_key); }
		public static void SetInt(string _key, int _value) { values[_key] = _value; }
		public static void SetString(string _key, string _value) { values[_key] = _value; }

		public static int GetInt(string _key, int _default = 0)
		{
			return values.TryGetValue(_key, out object v) && v is int i ? i : _default;
		}

		public static string GetString(string _key, string _default = "")
		{
			return values.TryGetValue(_key, out object v) && v is string s ? s : _default;
		}
	}

	public static class Debug
	{
		public static void Log(object _message) { Console.WriteLine("Log: " + _message); }
		public static void LogWarning(object _message) { Console.WriteLine("Warning: " + _message); }
		public static void LogError(object _message) { Console.WriteLine("Error: " + _message); }
	}

	/// <summary>
	/// Reads from the folder that Host.resourcesPath names; images are PNG files.
	/// </summary>
	public static class Resources
	{
		public static Object Load(string _path)
		{
			return Load<Texture2D>(_path);
		}

		public static T Load<T>(string _path) where T : Object
		{
			// Only .png files are read and any T but Sprite or Texture2D gives null, while Unity's
			// Resources loads every asset type.
			string file = Path.Combine(Host.resourcesPath ?? string.Empty, _path + ".png");
			if (Host.resourcesPath == null || !File.Exists(file))
				return null;
			var texture = new Texture2D(2, 2);
			if (!texture.LoadImage(File.ReadAllBytes(file)))
				return null;
			if (typeof(T) == typeof(Sprite))
				return (T)(Object)Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			return texture as T;
		}

		/// <summary>
		/// The empty body unloads nothing, whereas Unity frees assets no longer referenced and
		/// returns an AsyncOperation.
		/// </summary>
		public static void UnloadUnusedAssets()
		{
		}
	}
}
