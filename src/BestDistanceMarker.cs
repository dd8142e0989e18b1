/*
 * Places a marker at the stored best distance and plays an effect when the main player passes it.
 */
using UnityEngine;

public class BestDistanceMarker : MonoBehaviour
{
    public TextMesh text1;
    public TextMesh text2;
    public GameObject passEffect;

	void Start ()
    {
        float score = PlayerPrefs.GetInt ("highScore", 0);
        text1.text = "Best: " + score + " <size=26>m</size>";
        text2.text = text1.text;

        // In the tutorial the marker is removed. Otherwise a score of 250 puts it at x =
        // referenceDistance + 250, and a score of 0 leaves it where it was placed.
        if (UIManager.TutorialEnabled)
        {
            Destroy (gameObject);
        }
        else if (score > 0)
            transform.position = new Vector3(score + UIManager.main.referenceDistance, transform.position.y, transform.position.z);
    }
    
    void OnTriggerEnter (Collider collision)
    {
        PlayerCollider pc = collision.gameObject.GetComponent<PlayerCollider>();
        if (passEffect && pc != null && pc.player == Player.mainPlayer)
        {
            // The effect keeps its own x and z but takes the player's height.
            passEffect.transform.position = new Vector3(passEffect.transform.position.x, pc.transform.position.y, passEffect.transform.position.z);
            passEffect.SetActive(true);
            enabled = false;
        }
    }
}
