using UnityEngine;
using UnityEngine.UI;

class Logger : MonoBehaviour 
{
	private static string logText = string.Empty; 

	private static Logger main;
	public Text text;

	private static string path;

	void Awake()
	{
		main = this;
		
		text.text = logText;
	}

	public void LogText( string str )
	{
		text.text += "\n" + str;
	}

	public static void Log( string str )
	{
		#if UNITY_ANDROID
		if( path == null )
		{
			path = System.IO.Path.Combine(Application.persistentDataPath, "log.txt");
			System.IO.File.WriteAllText( path, "Init\n" );
		}
		#endif

		logText = logText + "\n" + str;

		#if UNITY_ANDROID
		System.IO.File.AppendAllText(path, str + "\n" );
		#endif

		Debug.Log (str);

		if( main != null )
		{
			main.LogText(str);
		}
	}
}
