// Stand-in for UnityEngine.SceneManagement: the host registers a builder per scene name; LoadScene
// destroys what is not DontDestroyOnLoad and builds the scene at the end of the frame; LoadSceneAsync
// reports progress 0.9 until allowSceneActivation, then builds the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal float progressValue;
		internal bool done;
		public bool allowSceneActivation = true;
		public float progress { get { return progressValue; } }
		public bool isDone { get { return done; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

		// Host side: how a scene's objects are made.
		public static void RegisterScene(string name, Action builder) { builders[name] = builder; }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (!builders.ContainsKey(sceneName)) throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
			if (Engine.InFrame) Engine.endOfFrame.Add(() => Build(sceneName, mode));
			else Build(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!builders.ContainsKey(sceneName)) throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
			var op = new AsyncOperation { allowSceneActivation = true };
			Action poll = null;
			poll = () =>
			{
				if (op.progressValue < 0.9f) op.progressValue = 0.9f;
				if (op.allowSceneActivation) { Build(sceneName, mode); op.progressValue = 1f; op.done = true; }
				else Engine.endOfFrame.Add(poll);
			};
			Engine.endOfFrame.Add(poll);
			return op;
		}

		static void Build(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (var root in Engine.RootObjects.ToArray())
					if (!root.dontDestroy) Engine.DestroyNow(root);
			Engine.LoadScene(builders[sceneName]);
		}
	}
}
