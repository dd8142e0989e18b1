// Stands in for UnityEngine.AndroidJavaObject / AndroidJavaClass (Unity's JNI bridge), only the
// members the game calls (src/Share.cs). There is no Java VM: the few Java classes the game uses are
// modelled just enough to keep what it builds:
//   android.content.Intent: setAction / setType / putExtra(key, value) fill action, type, extras
//     (each returns the intent); the static ACTION_SEND, EXTRA_STREAM, EXTRA_TEXT, EXTRA_SUBJECT
//     fields are the Android SDK constant strings;
//   java.io.File(path) and the android.net.Uri that Uri.fromFile(file) returns hold that path;
//   com.unity3d.player.UnityPlayer.currentActivity is one activity object whose
//     startActivity(intent) keeps the intent in lastStartedIntent and prints one line with its
//     action, type and extras (the shared file is the stream extra's Uri).
// Other methods and static fields return default values.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		static readonly Dictionary<string, string> intentConstants = new Dictionary<string, string>
		{
			{ "ACTION_SEND", "android.intent.action.SEND" },
			{ "EXTRA_STREAM", "android.intent.extra.STREAM" },
			{ "EXTRA_TEXT", "android.intent.extra.TEXT" },
			{ "EXTRA_SUBJECT", "android.intent.extra.SUBJECT" },
		};

		static AndroidJavaObject currentActivity;

		/// <summary>The intent last passed to the current activity's startActivity.</summary>
		public static AndroidJavaObject lastStartedIntent { get; private set; }

		public string className { get; private set; }
		/// <summary>java.io.File and android.net.Uri: the file path.</summary>
		public string path { get; private set; }
		/// <summary>android.content.Intent: the action, MIME type and extras set on it.</summary>
		public string action { get; private set; }
		public string type { get; private set; }
		public readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			if (className == "java.io.File" && args.Length > 0)
				path = args[0] as string;
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(methodName, args);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return As<ReturnType>(Invoke(methodName, args));
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			object result = null;
			if (className == "android.net.Uri" && methodName == "fromFile" && args.Length > 0)
			{
				AndroidJavaObject file = args[0] as AndroidJavaObject;
				result = new AndroidJavaObject("android.net.Uri") { path = file != null ? file.path : null };
			}
			return As<ReturnType>(result);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			object result = null;
			string constant;
			if (className == "android.content.Intent" && intentConstants.TryGetValue(fieldName, out constant))
				result = constant;
			else if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
			{
				if (currentActivity == null)
					currentActivity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
				result = currentActivity;
			}
			return As<FieldType>(result);
		}

		public override string ToString()
		{
			return path != null ? className + "(" + path + ")" : className;
		}

		object Invoke(string methodName, object[] args)
		{
			if (className == "android.content.Intent")
			{
				switch (methodName)
				{
				case "setAction":
					action = args[0] as string;
					return this;
				case "setType":
					type = args[0] as string;
					return this;
				case "putExtra":
					extras[args[0] as string] = args[1];
					return this;
				}
			}
			else if (this == currentActivity && methodName == "startActivity" && args.Length > 0)
			{
				AndroidJavaObject intent = args[0] as AndroidJavaObject;
				if (intent != null)
				{
					lastStartedIntent = intent;
					Debug.Log("Android: intent " + intent.action + " started (type " + intent.type + "; " +
						string.Join("; ", intent.extras.Select(e => e.Key + " " + e.Value)) + ")");
				}
			}
			return null;
		}

		static T As<T>(object value)
		{
			return value is T ? (T)value : default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
