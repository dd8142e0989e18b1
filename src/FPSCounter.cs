/*
 * Shows frames per second in the sibling Text, averaged over each updateInterval of unscaled time.
 * It raises the target frame rate to 250 while enabled and sets it to 60 when disabled.
 */
using System;
using UnityEngine;

using UnityEngine.UI;

public class FPSCounter : MonoBehaviour {
    public double updateInterval = 0.5;

    double accum = 0;
    double frames = 0;
    double timeleft;

    float lastUpdateTime = 0f;
    
    void Start() {
        if (!GetComponent<Text>()) {
            print("FramesPerSecond needs a GUIText component!");
            enabled = false;
            return;
        }
        timeleft = updateInterval;
    }

    void OnEnable() {
        Application.targetFrameRate = 250;
    }

    void OnDisable() {
        Application.targetFrameRate = 60;
    }

    void Update() {
        ++frames;
        if ((Time.unscaledTime - lastUpdateTime) > updateInterval) {
            // For example, 30 frames over 0.5 seconds reads "60.00".
            double fps = frames / (Time.unscaledTime - lastUpdateTime);

            string format = System.String.Format("{0:F2}", fps);
            GetComponent<Text>().text = "" + format;

            frames = 0;            
            lastUpdateTime = Time.unscaledTime;
        }
    }
}
