using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;
using System.Globalization;


public class Config
{
	[System.Serializable]
	public class ConfigParam
	{
		public string name;
		public string value;

		public ConfigParam( string line )
		{
			if( string.IsNullOrEmpty( line ) )
				return;

			string[] segs = line.Split (new char[]{'='}, 2);
			
			if( segs.Length > 0 && segs [0].Trim ().Length > 0 && segs [0].Trim ()[0] == '#' )
				return; //this is a comment line

			if( segs.Length == 2 )
			{
				name = segs[0].Trim();
				value = segs[1].Trim();
			}
		}

		public ConfigParam( string name, string value )
		{
			this.name = name;
			this.value = value;
		}

		public override string ToString ()
		{
            return name + "=" + value;
        }

		public bool AsBool()
		{
			return bool.Parse ( value );
		}

		public int AsInt()
		{
			return int.Parse ( value );
		}

		public float AsFloat()
		{
			return float.Parse( value, CultureInfo.InvariantCulture );
		}

		public Vector3 AsVector3()
		{
			return StringToVector3 ( value );
		}

        public Vector4 AsVector4()
        {
            return StringToVector4(value);
        }

        public Rect AsRect()
		{
			return StringToRect( value );
		}

		public string[] AsList()
		{
			return value.Split (',');
		}

		public Color AsColor()
		{
			return StringToColor(value);
		}

		public KeyCode AsKey()
		{
			try
			{
				return (KeyCode)Enum.Parse( typeof(KeyCode), value);
			}
			catch
			{
				Logger.Log( "Ivalid KeyCode: " + name + "=" + value);
			}
			
			return (KeyCode)0;
		}

		public string AsString()
		{
			return value;
		}
    }

	public static Dictionary< string, Config.ConfigParam > configValues = new Dictionary< string, Config.ConfigParam >();

	public static ConfigParam GetConfigValue( string valueName, object defaultValue=null )
	{
		if( !initialized )
			LoadConfig();

		if( !configValues.ContainsKey(valueName) )
		{
			configValues[valueName] = new ConfigParam( valueName, Convert.ToString( defaultValue, CultureInfo.InvariantCulture ) );
		}

		return configValues[valueName];
	}

	static Vector3 StringToVector3( string rString )
	{
        rString = rString.Trim(new char[] { '\'', '"', '(', ')' });
		string[] temp = rString.Split(',');
		float x = float.Parse(temp[0].Trim(), CultureInfo.InvariantCulture);
		float y = float.Parse(temp[1].Trim(), CultureInfo.InvariantCulture);
		float z = float.Parse(temp[2].Trim(), CultureInfo.InvariantCulture);
		Vector3 rValue = new Vector3(x, y, z);
		return rValue;
	}

    static Vector4 StringToVector4(string rString)
    {
        rString = rString.Trim(new char[] { '\'', '"', '(', ')' });
        string[] temp = rString.Split(',');
        float x = float.Parse(temp[0].Trim(), CultureInfo.InvariantCulture);
        float y = float.Parse(temp[1].Trim(), CultureInfo.InvariantCulture);
        float z = float.Parse(temp[2].Trim(), CultureInfo.InvariantCulture);
        float w = float.Parse(temp[3].Trim(), CultureInfo.InvariantCulture);
        Vector4 rValue = new Vector4(x, y, z, w);
        return rValue;
    }

    static Quaternion StringToQuaternion(string rString)
    {
        rString = rString.Trim(new char[] { '\'', '"', '(', ')' });
        string[] temp = rString.Split(',');
        float x = float.Parse(temp[0].Trim(), CultureInfo.InvariantCulture);
        float y = float.Parse(temp[1].Trim(), CultureInfo.InvariantCulture);
        float z = float.Parse(temp[2].Trim(), CultureInfo.InvariantCulture);
        float w = float.Parse(temp[3].Trim(), CultureInfo.InvariantCulture);
        Quaternion rValue = new Quaternion(x, y, z, w);
        return rValue;
    }

	static Color StringToColor( string rString )
    {
		Color color = Color.black;
		color.a = 1.0f;
		
		rString = rString.Trim(new char[] {'\'', '"', '(', ')'});
        string[] temp = rString.Split(',');

		if( temp.Length > 1 )
		{
			if( temp.Length>0)
				color.r = float.Parse (temp[0].Trim(), CultureInfo.InvariantCulture);
			
			if( temp.Length>1)
				color.g = float.Parse (temp[1].Trim(), CultureInfo.InvariantCulture);
			
			if( temp.Length>2)
				color.b = float.Parse (temp[2].Trim(), CultureInfo.InvariantCulture);

			if( temp.Length>3)
				color.a = float.Parse (temp[3].Trim(), CultureInfo.InvariantCulture);
		}
		else
		{
			color.r = System.Convert.ToByte(rString.Substring(1, 2), 16) / 255.0f;
			color.g = System.Convert.ToByte(rString.Substring(3, 2), 16) / 255.0f;
			color.b = System.Convert.ToByte(rString.Substring(5, 2), 16) / 255.0f;
			color.a = 1.0f;
		}

        return color;
	}

	static Rect StringToRect( string rString )
	{
		rString = rString.Replace ("width", "");
		rString = rString.Replace ("height", "");
		rString = rString.Trim(new char[] {'\'', '"', '(', ')'});
        string[] temp = rString.Split(',');
		float x = float.Parse(temp[0].Trim(new char[]{':', 'x', 'y', 'w', 'h', ' '}), CultureInfo.InvariantCulture);
		float y = float.Parse(temp[1].Trim(new char[]{':', 'x', 'y', 'w', 'h', ' '}), CultureInfo.InvariantCulture);
		float z = float.Parse(temp[2].Trim(new char[]{':', 'x', 'y', 'w', 'h', ' '}), CultureInfo.InvariantCulture);
		float w = float.Parse(temp[3].Trim(new char[]{':', 'x', 'y', 'w', 'h', ' '}), CultureInfo.InvariantCulture);
		return new Rect(x, y, z, w);
	}

	private static bool initialized = false;

	static ConfigParam ParseConfigLine( string line )
	{
		var configParam = new ConfigParam( line );

		if( !string.IsNullOrEmpty( configParam.name ) )
		{
			configValues[ configParam.name ] = configParam;
		}

		return configParam;
	}

	public static bool Updated = false;

	private static KeyCode reloadConfigKey = KeyCode.R;

	public static bool Update()
	{
		Updated = false;

		if (Input.GetKeyDown (reloadConfigKey))
		{
			LoadConfig (true);
			return Updated = true;
		}
		else
		{
			return false;
		}
	}

	public static void LoadConfig( bool force = false )
	{
        try
		{
			if( force || !initialized )
			{
				initialized = true;

				#if UNITY_IPHONE || UNITY_ANDROID
                using (StreamReader sr = File.OpenText("config.txt"))
				#else
                string configPath = Application.dataPath + "/config.txt";
                using (StreamReader sr = File.OpenText(configPath))
				#endif
				{
					Logger.Log( "Loading config..." );

                    while (!sr.EndOfStream)
                    {
                        ParseConfigLine(sr.ReadLine());
                    }
                }

				reloadConfigKey = GetConfigValue( "hotkeyReloadConfig", reloadConfigKey ).AsKey();
			}
        }
        catch (IOException e)
        {
            Debug.Log(e.ToString());
        }
    }

	public static void SaveConfig ()
	{
		var newParams = new Dictionary< string, ConfigParam >( configValues );

		string newFileText = string.Empty;
		
		try
		{
			string configPath = Application.dataPath + "/config.txt";

			#if UNITY_IPHONE || UNITY_ANDROID
			using (StreamReader sr = File.OpenText("config.txt"))
			#else
			using (StreamReader sr = File.OpenText(configPath))
			#endif
			{
				while (!sr.EndOfStream)
				{
					string line = sr.ReadLine();

					ConfigParam configParam = new ConfigParam( line );

					if( !string.IsNullOrEmpty( configParam.name ) && newParams.ContainsKey( configParam.name ) )
					{
						newFileText += newParams[ configParam.name ].ToString();
						newParams.Remove( configParam.name );
					}
					else
					{
						newFileText += line;
					}

					newFileText += "\r\n";
				}
			}

			foreach( ConfigParam configParam in newParams.Values )
				newFileText += configParam.ToString() + "\r\n";

			StreamWriter writer;

			#if UNITY_IPHONE || UNITY_ANDROID
            writer = File.CreateText("config.txt");
			#else
            writer = File.CreateText(configPath);
			#endif

			using (writer)
			{
				writer.Write( newFileText );
				writer.Flush ();
			}
		}
		catch (IOException e)
		{
			UnityEngine.Debug.Log( "Error saving config:\n" + e.ToString () );
		}
	}
}
