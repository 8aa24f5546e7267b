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

	public void Dispose()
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

	protected static void Run(float _seconds, float _deltaTime = 0.02f)
	{
		for (float t = 0; t < _seconds - 1e-4f; t += _deltaTime)
			Host.Frame(_deltaTime);
	}
}
