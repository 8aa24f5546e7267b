// The host's part of the engine stand-in, which is no Unity API: the settings and input that a
// device would give, one frame at a time, and a fresh start for the tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Host
	{
		public static string version = "1.0";
		public static bool isEditor;
		public static string dataPath = ".";
		public static string persistentDataPath = ".";
		public static string resourcesPath;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int screenWidth = 1920;
		public static int screenHeight = 1080;
		public static readonly List<Touch> touches = new List<Touch>();
		public static Vector3 acceleration;
		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		public static string openedURL;

		static float fixedTime;

		/// <summary>
		/// One frame: Start where due, FixedUpdate per fixed step, Update, coroutines, LateUpdate.
		/// </summary>
		public static void Frame(float _deltaTime)
		{
			Time.frameCount++;
			Time.deltaTime = _deltaTime;
			Time.time += _deltaTime;
			Time.realtimeSinceStartup += _deltaTime;

			foreach (MonoBehaviour mb in MonoBehaviour.all.ToArray())
			{
				if (!mb.started && mb.live)
				{
					mb.started = true;
					mb.SendMessage("Start");
				}
			}
			for (fixedTime += _deltaTime; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
			{
				Send("FixedUpdate");
			}
			Send("Update");
			foreach (Coroutine c in MonoBehaviour.coroutines.ToArray())
			{
				if (c.frame < Time.frameCount && Time.time >= c.resumeAt && MonoBehaviour.coroutines.Contains(c) && !MonoBehaviour.Step(c))
					MonoBehaviour.coroutines.Remove(c);
			}
			Send("LateUpdate");
		}

		/// <summary>
		/// The app going to the background and back.
		/// </summary>
		public static void Pause(bool _paused)
		{
			Send("OnApplicationPause", _paused);
		}

		static void Send(string _message, params object[] _args)
		{
			foreach (MonoBehaviour mb in MonoBehaviour.all.ToArray())
			{
				if (mb.running)
					mb.SendMessage(_message, _args);
			}
		}

		/// <summary>
		/// Destroys every object and clears time, input, PlayerPrefs and the device's state.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.all.ToArray())
			{
				if (go.transform.parent == null)
					Object.Destroy(go);
			}
			Time.time = Time.deltaTime = Time.realtimeSinceStartup = fixedTime = 0;
			Time.frameCount = 0;
			touches.Clear();
			keys.Clear();
			acceleration = Vector3.zero;
			PlayerPrefs.values.Clear();
			isEditor = false;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			openedURL = null;
			AudioListener.pause = false;
		}
	}
}
