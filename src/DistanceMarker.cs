using UnityEngine;

public class DistanceMarker : MonoBehaviour {

    void Start() {
        if(UIManager.TutorialEnabled) {
            Destroy(gameObject);
        }
    }

    void Update() {
        if(Player.mainPlayer != null) {
            // Moves only after the player passes 50 units beyond the marker.
            if(Player.mainPlayer.transform.position.x > transform.position.x + 50f) {
                if(UIManager.TutorialEnabled) {
                    Destroy(gameObject);
                }
                int nextPos = 100;
                if(Player.mainPlayer.transform.position.x > 100f) {
                    if(Player.mainPlayer.transform.position.x < 200f) {
                        nextPos = 250;
                    }
                    else {
                        // Example: at x = 730, the marker moves to (1 + 1) * 500 = 1000.
                        nextPos = ((int)(Player.mainPlayer.transform.position.x / 500f) + 1) * 500;
                    }
                }
                print("Moving distance marker to: " + nextPos);
                text.text = nextPos + "<size=26>m</size>";
                // Distances are offset by referenceDistance to get world x.
                transform.position = new Vector3(nextPos - UIManager.main.referenceDistance, transform.position.y, transform.position.z);
            }
        }
    }

    public TextMesh text;

}
