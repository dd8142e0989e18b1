using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test boots the example host in a fresh data folder (PlayerPrefs, config.txt) and the boot's
// loading screen is run until the main menu stands.
public abstract class GameTest : IDisposable
{
	protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected void Boot(Action<string> prepare = null)
	{
		Directory.CreateDirectory(dataDir);
		prepare?.Invoke(dataDir);
		UnityEngine.Debug.quiet = true;
		Engine.ThrowScriptErrors = true;
		Host.Boot(dataDir);
		Host.Wait(2.5f);
	}

	public void Dispose()
	{
		Engine.ThrowScriptErrors = false;
		// The folder stays: the game's Logger keeps the log path of the first run of the process.
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
	}
}
