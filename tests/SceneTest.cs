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

	protected static void Run(float _seconds, float _deltaTime = 0.02f)
	{
		for (float t = 0; t < _seconds - 1e-4f; t += _deltaTime)
			Host.Frame(_deltaTime);
	}
}
