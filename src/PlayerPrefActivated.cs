/*
 * Saves an on/off state to PlayerPrefs and applies it, either to the object's active flag or to a
 * UI Toggle's isOn. In Start, the stored value wins; if none is stored, the current scene state is
 * used, so nothing changes. RememberActivateion stores the new state as 1 or 0 and applies it at
 * once. The Other type stores the value but applies nothing.
 */
using UnityEngine;

public class PlayerPrefActivated : MonoBehaviour
{
	public enum ActivationType	//make sure you add settings below to handle each other case
	{
		GameObjectActive,
		ToggleIsOn,
		Other
	};

	public string prefName;
	public ActivationType type;

	// Use this for initialization
	void Start ()
	{
		if( string.IsNullOrEmpty(prefName) )
		{
			// With no name given, the key is the object's name plus "Active".
			prefName = gameObject.name + "Active";
		}
		
		//default
		int active = 0;

		if (type == ActivationType.GameObjectActive)
		{
				active = gameObject.activeSelf ? 1 : 0;
		}
		else if (type == ActivationType.ToggleIsOn)
		{
				active = gameObject.GetComponent<UnityEngine.UI.Toggle> ().isOn? 1 : 0;
		}

		// Only a stored 1 counts as on; any other stored value turns the object or toggle off.
		SetActivationState ( PlayerPrefs.GetInt(prefName, active ) == 1 );
	}

	void SetActivationState(bool active)
	{
		if( type == ActivationType.GameObjectActive )
		{
			gameObject.SetActive( active );
		}
				else if (type == ActivationType.ToggleIsOn)
				{
						gameObject.GetComponent<UnityEngine.UI.Toggle> ().isOn = active;
				}
	}

	public void RememberActivateion (bool active)
	{
		if( active )
		{
			PlayerPrefs.SetInt( prefName, 1 );
		}
		else
		{
			PlayerPrefs.SetInt( prefName, 0 );
		}

		SetActivationState (active);
	}
}
