using UnityEngine;

/// <summary>
/// Each frame forces Time.timeScale to the timeScale field, overwriting any value set elsewhere.
/// </summary>
public class TimeManipulation : MonoBehaviour {

	public float timeScale = 1.0f;
	private float lastTimeScale = 1.0f;

	void Update () {
		if (Time.timeScale != timeScale){
			lastTimeScale = timeScale;
			Time.timeScale = timeScale;
		}
	}
}
