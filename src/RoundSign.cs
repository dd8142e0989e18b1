/*
 * Each OnAnim call advances the round counter, plays "Anim", shows "Round N" and passes N to
 * UIManager.
 */
using UnityEngine;

public class RoundSign : MonoBehaviour 
{
	public TextMesh text;
	int round = 0;

	void Start () 
	{
	
	}

    public void OnAnim()
    {
        round++;
        if (round > 0)
        {
            GetComponent<Animation>().Play("Anim");
            text.text = "Round " + round.ToString();
            UIManager.SetRoundNumber(round);
        }
    }
}
