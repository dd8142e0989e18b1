/*
 * Removes itself while the tutorial is enabled. Otherwise, once the main player is 50 units past
 * it, it jumps ahead to the next milestone, measured from UIManager's reference distance, and
 * updates its label.
 */
using UnityEngine;

public class DistanceMarker : MonoBehaviour {

    void Start() {
        if(UIManager.TutorialEnabled) {
            Destroy(gameObject);
        }
    }

    void Update() {
        if(Player.mainPlayer != null) {
            if(Player.mainPlayer.transform.position.x > transform.position.x + 50f) {
                if(UIManager.TutorialEnabled) {
                    Destroy(gameObject);
                }
                // Below 100 past the reference the next milestone is 100; from 100 to 200 it is
                // 250; beyond that it is the next multiple of 500.
                int nextPos = 100;
                float dist = Player.mainPlayer.transform.position.x - UIManager.main.referenceDistance;
                if(dist > 100f) {
                    if(dist < 200f) {
                        nextPos = 250;
                    }
                    else {
                        // Example: at 730 m, the marker moves to (1 + 1) * 500 = 1000.
                        nextPos = ((int)(dist / 500f) + 1) * 500;
                    }
                }
                print("Moving distance marker to: " + nextPos);
                text.text = nextPos + "<size=26>m</size>";
                transform.position = new Vector3(nextPos + UIManager.main.referenceDistance, transform.position.y, transform.position.z);
            }
        }
    }

    public TextMesh text;

}
