using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test starts from the host's fresh start, with a data folder of its own.
/// </summary>
public abstract class SceneTest : IDisposable
{
	protected readonly string folder;

	protected SceneTest()
	{
		Host.Reset();
		folder = System.IO.Directory.CreateTempSubdirectory("scene").FullName;
		Host.persistentDataPath = folder;
		Host.dataPath = folder;
	}

	public virtual void Dispose()
	{
		System.IO.Directory.Delete(folder, true);
	}

	/// <summary>
	/// A file of the repository, such as the game's language table.
	/// </summary>
	protected static string Repo(string _path)
	{
		string dir = AppContext.BaseDirectory;
		while (!System.IO.Directory.Exists(System.IO.Path.Combine(dir, "src")))
			dir = System.IO.Path.GetDirectoryName(dir);
		return System.IO.Path.Combine(dir, _path);
	}

	/// <summary>
	/// What the scripts log while the action runs.
	/// </summary>
	protected static string Log(Action _action)
	{
		var log = new System.IO.StringWriter();
		System.IO.TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			_action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	/// <summary>
	/// Sets a serialized field, whatever its access, as a scene does.
	/// </summary>
	protected static void Set(object _target, string _field, object _value)
	{
		for (Type t = _target.GetType(); t != null; t = t.BaseType)
		{
			var field = t.GetField(_field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
			if (field != null)
			{
				field.SetValue(_target, _value);
				return;
			}
		}
		throw new ArgumentException(_field);
	}

	/// <summary>
	/// An object under the parent (or, without one, an inactive object of its own), its components
	/// added once it hangs there, so that a scene still inactive wakes them only when it is activated.
	/// </summary>
	protected static GameObject Child(GameObject _parent, string _name, params Type[] _components)
	{
		bool rect = Array.IndexOf(_components, typeof(RectTransform)) >= 0;
		var go = rect ? new GameObject(_name, typeof(RectTransform)) : new GameObject(_name);
		if (_parent != null)
			go.transform.SetParent(_parent.transform, false);
		else
			go.SetActive(false);
		foreach (Type type in _components)
		{
			if (type != typeof(RectTransform))
				go.AddComponent(type);
		}
		return go;
	}

	/// <summary>
	/// The inactive root that a test builds its scene under.
	/// </summary>
	protected static GameObject Root()
	{
		var root = new GameObject("scene");
		root.SetActive(false);
		return root;
	}

	protected static void Run(float _seconds, float _deltaTime = 0.02f)
	{
		for (float t = 0; t < _seconds - 1e-4f; t += _deltaTime)
			Host.Frame(_deltaTime);
	}
}
