/*
 * Every 0.2 seconds of unscaled time, shows the player's x offset from the UI manager's reference
 * distance in whole metres, skipping negative or unchanged values.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistanceUI : MonoBehaviour {

    Text text;
    int lastDist = 0;

    public int mSize = 20;

    void Start() {
        text = GetComponent<Text>();


    }
    /// <summary>
    /// Starting at -2 makes the first Update refresh at once.
    /// </summary>
    float lastUpdateTime = -2;

    void Update() {
        if (Time.unscaledTime - lastUpdateTime > 0.2f && Player.mainPlayer != null) {
            lastUpdateTime = Time.unscaledTime;
            int dist = (int)(((Player.mainPlayer).transform.position.x - UIManager.main.referenceDistance));
            if (dist >= 0 && dist != lastDist) {
                lastDist = dist;
                text.text = dist + "<size=" + mSize + ">m</size>";
            }
        }
    }
}
