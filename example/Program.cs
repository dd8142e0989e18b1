// The host program: plays Unity's part for the game's scripts. It points the application paths at a data
// folder, registers the scenes' builders (MainScene.cs), boots through the loading screen, runs frames at
// 60 fps of game time and reads input commands from standard input, one a line:
//   wait SECONDS | tap X Y | swipe X1 Y1 X2 Y2 | key NAME | press OBJECT/PATH [N | OPTION] | show | quit
// Screen coordinates are pixels from the bottom left of a 720x1280 portrait screen.
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Host
{
	public const float FrameTime = 1f / 60f;

	// Sets up paths (PlayerPrefs, config.txt and files persist in dataDir) and boots the game.
	public static void Boot(string dataDir)
	{
		Engine.Reset();
		dataDir = Path.GetFullPath(dataDir);
		Directory.CreateDirectory(dataDir);
		Application.persistentDataPath = dataDir;
		Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
		// On Android the game reads config.txt from the working folder: a copy of the shipped one.
		string config = Path.Combine(dataDir, "config.txt");
		if (!File.Exists(config)) File.Copy(Path.Combine(Application.dataPath, "config.txt"), config);
		Directory.SetCurrentDirectory(dataDir);
		// One seed for every start, so a command script plays the same way each time.
		UnityEngine.Random.InitState(1);
		SceneManager.RegisterScene("Loading", MainScene.BuildLoadingScene);
		SceneManager.RegisterScene("Main", MainScene.Build);
		SceneManager.LoadScene("Loading");
	}

	public static void Frame() { Engine.Step(FrameTime); }

	public static void Wait(float seconds)
	{
		int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
		for (int i = 0; i < frames; i++) Frame();
	}

	public static void Tap(float x, float y)
	{
		Input.SetPointer(new Vector2(x, y), true);
		Frame();
		Input.SetPointer(new Vector2(x, y), false);
		Frame();
	}

	public static void Swipe(float x1, float y1, float x2, float y2)
	{
		const int steps = 6;
		for (int i = 0; i <= steps; i++)
		{
			Input.SetPointer(Vector2.Lerp(new Vector2(x1, y1), new Vector2(x2, y2), (float)i / steps), true);
			Frame();
		}
		Input.SetPointer(new Vector2(x2, y2), false);
		Frame();
	}

	public static void Key(KeyCode key)
	{
		Input.PressKey(key);
		Frame();
	}

	// Finds an active object by its path from a root object ("Canvas/StartUI/PlayButton"); of same-named
	// objects under one parent, the Nth (from 1) that is active.
	public static GameObject FindPath(string path, int n = 1)
	{
		string[] parts = path.Split('/');
		foreach (var root in Engine.RootObjects)
		{
			if (root.name != parts[0] || !root.activeInHierarchy) continue;
			if (parts.Length == 1) return root;
			Transform found = root.transform.Find(string.Join("/", parts.Skip(1)));
			Transform t = found?.parent.Cast<Transform>().Where(c => c.name == found.name && c.gameObject.activeInHierarchy).ElementAtOrDefault(n - 1);
			if (t != null) return t.gameObject;
		}
		return null;
	}

	// Clicks that Button or flips that Toggle (arg N: the Nth of that path), or picks the Dropdown's option
	// with the text arg, then runs a frame.
	public static bool Press(string path, string arg = null)
	{
		int n;
		bool nth = int.TryParse(arg, out n);
		GameObject g = FindPath(path, nth ? n : 1);
		if (g == null) return false;
		var button = g.GetComponent<Button>();
		var toggle = g.GetComponent<Toggle>();
		var dropdown = g.GetComponent<Dropdown>();
		int option = dropdown != null && dropdown.interactable ? dropdown.options.FindIndex(o => o.text == arg) : -1;
		if (option >= 0) Engine.QueueUIEvent(() => dropdown.value = option);
		else if (arg != null && !nth) return false;
		else if (button != null && button.interactable) Engine.QueueUIEvent(button.onClick.Invoke);
		else if (toggle != null && toggle.interactable) Engine.QueueUIEvent(() => toggle.isOn = !toggle.isOn);
		else return false;
		Frame();
		return true;
	}

	// What a player sees: the open screens, the active texts and the figures of the run; and the mixer's levels.
	public static string Show()
	{
		var lines = new List<string>();
		var ui = UIManager.main;
		if (ui != null)
		{
			var screens = new[] { ("menu", ui.startUI), ("game", ui.gameUI), ("continue", ui.continueUI), ("gameover", ui.gameOverUI),
				("settings", ui.settingsUI), ("genderselect", ui.genderSelectScreen), ("charselect", ui.charSelectUI ? ui.charSelectUI.gameObject : null),
				("pause", ui.pauseMenu) };
			lines.Add("screen: " + string.Join(" ", screens.Where(s => s.Item2 != null && s.Item2.activeInHierarchy).Select(s => s.Item1)));
			if (Player.mainPlayer != null)
				lines.Add("distance: " + (int)(Player.mainPlayer.transform.position.x - ui.referenceDistance) + (Player.mainPlayer.dead ? " (dead)" : ""));
			if (Player.mainPlayer != null && BouncyCastle.main != null)
				lines.Add("inflation: " + (int)(100f * Mathf.Clamp01(1f - BouncyCastle.main.deflationAmt)) + "%");
			lines.Add("candy: " + ui.numCoins + "  session candy: " + ui.sessionCoins + "  round: " + UIManager.RoundNumber + "  best: " + PlayerPrefs.GetInt("highScore", 0));
		}
		// What a player hears: the mixer's levels.
		var mixer = GameManager.main != null ? GameManager.main.mainAudioMixer : null;
		if (mixer != null)
			lines.Add("mixer dB: " + string.Join("  ", new[] { "Master", "Music", "Ambient", "SFX", "UI", "VoiceOver" }.Select(v => { mixer.GetFloat(v, out float f); return v + " " + f; })));
		foreach (var root in Engine.RootObjects)
			foreach (var text in root.GetComponentsInChildren<Text>())
				if (!string.IsNullOrEmpty(text.text) && text.enabled) lines.Add("text " + PathOf(text.transform) + ": " + text.text);
		foreach (var root in Engine.RootObjects)
			foreach (var mesh in root.GetComponentsInChildren<TextMesh>())
				if (!string.IsNullOrEmpty(mesh.text)) lines.Add("text " + PathOf(mesh.transform) + ": " + mesh.text);
		return string.Join("\n", lines);
	}

	static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

	// Runs one command line; returns false on quit.
	public static bool Command(string line, TextWriter output)
	{
		string[] w = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return true;
		var ci = System.Globalization.CultureInfo.InvariantCulture;
		try
		{
			switch (w[0])
			{
				case "wait": Wait(float.Parse(w[1], ci)); break;
				case "tap": Tap(float.Parse(w[1], ci), float.Parse(w[2], ci)); break;
				case "swipe": Swipe(float.Parse(w[1], ci), float.Parse(w[2], ci), float.Parse(w[3], ci), float.Parse(w[4], ci)); break;
				case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
				case "press":
					string path = string.Join(" ", w.Skip(1)), arg = null;
					// Where the whole line names no object, its last word is N or the option.
					if (FindPath(path) == null && w.Length > 2) { path = string.Join(" ", w.Skip(1).SkipLast(1)); arg = w[w.Length - 1]; }
					if (!Press(path, arg)) output.WriteLine("error: no active button or toggle at " + string.Join(" ", w.Skip(1)));
					break;
				case "show": output.WriteLine(Show()); break;
				case "quit": return false;
				default: output.WriteLine("error: unknown command " + w[0]); break;
			}
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
		{
			output.WriteLine("error: " + line.Trim() + ": " + e.Message);
		}
		return true;
	}
}

public static class Program
{
	public static int Main(string[] args)
	{
		string dataDir = Environment.GetEnvironmentVariable("GAME_DATA") ?? "gamedata";
		for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--data") dataDir = args[i + 1];
		Host.Boot(dataDir);
		// The loading screen plays, then the main menu stands.
		Host.Wait(2.5f);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line.Trim());
			if (!Host.Command(line, Console.Out)) break;
		}
		return 0;
	}
}
