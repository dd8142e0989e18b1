using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test boots the example host in a fresh data folder (PlayerPrefs, config.txt) and the boot's
// loading screen is run until the main menu stands.
public abstract class GameTest : IDisposable
{
	protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	// The game's static fields as a new process has them: taken once, before any test ran the game.
	static readonly List<(FieldInfo field, object value)> initialStatics = typeof(UIManager).Assembly.GetTypes()
		.Where(t => !t.IsGenericTypeDefinition)
		.SelectMany(t => { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle); return t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly); })
		.Where(f => !f.IsLiteral && !f.IsInitOnly)
		.Select(f => (f, f.GetValue(null))).ToList();

	static void FreshStatics()
	{
		foreach (var (field, value) in initialStatics)
			field.SetValue(null, value == null || value is string || value.GetType().IsValueType || value is Delegate ? value : Activator.CreateInstance(value.GetType(), true));
	}

	protected void Boot(Action<string> prepare = null)
	{
		FreshStatics();
		Directory.CreateDirectory(dataDir);
		prepare?.Invoke(dataDir);
		UnityEngine.Debug.quiet = true;
		Engine.ThrowScriptErrors = true;
		Host.Boot(dataDir);
		Host.Wait(2.5f);
	}

	// The first active component of that type in the scene.
	protected static T FindActive<T>() { return Engine.RootObjects.SelectMany(r => r.GetComponentsInChildren<T>()).FirstOrDefault(); }

	// A piece of the course by name, from the level's segments or what their spawners lay.
	protected static GameObject Piece(string name)
	{
		var level = UIManager.main.gameRoot.GetComponentInChildren<LevelGenerator>(true);
		var segments = level.tiers.SelectMany(t => t.segments).Select(s => s.gameObject);
		var laid = segments.SelectMany(s => s.GetComponentsInChildren<SimpleSpawner>(true)).SelectMany(s => s.spawnObjects).Select(o => o.prefab);
		return segments.Concat(laid).SelectMany(g => g.GetComponentsInChildren<Transform>(true)).First(t => t.name == name).gameObject;
	}

	public void Dispose()
	{
		Engine.ThrowScriptErrors = false;
		// The folder stays: the game's Logger keeps the log path of the first run of the process.
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
	}
}
