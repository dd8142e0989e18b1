/*
 * Rolls a candy amount once, shows it as "+N" text scaled by candyMultiplier, and splits the
 * unscaled amount across the ribbon particle systems as emitted particles. Init may run before
 * Start: the first call picks totalCandy and later calls return the cached value. For daily
 * rewards it also stores the current time in PlayerPrefs. It fills a "DoubleGiftCountText" label,
 * and any CandyReward under it, with amounts derived from the roll.
 */
using UnityEngine;

using System.Collections.Generic;
using UnityEngine.UI;

public class CandyReward : MonoBehaviour 
{
	public int candyMultiplier = 1;
	public Vector2 candyRange;
	public List<ParticleSystem> pfx;
	public AdvText text;
	public bool fadeText = true;
	public bool setTextParent;
	/// <summary>
	/// -1 means "not rolled yet"; Init replaces it once and then reuses it.
	/// </summary>
	private int totalCandy=-1;

	public bool dailyReward;

	public int Init()
	{
		
		if( totalCandy < 0 )
		{	
						if( dailyReward )
						{
								// Minutes since a fixed epoch.
								float currTime = (float)(System.DateTime.Now - new System.DateTime(2000,1,1) ).TotalMinutes;

								// With no stored gift time, the first gift is fixed at 25 and the
								// stored time moves 1435 minutes back.
								if( PlayerPrefs.GetFloat("lastGift", 0) <= 0 )
								{
									candyRange = new Vector2(25,25);
									currTime -= 1435;
								}

								PlayerPrefs.SetFloat("lastGift", currTime);
						}
				
			// Integer Random.Range excludes its upper bound, so (10,20) gives 10 to 19, while an
			// equal pair such as (25,25) gives exactly 25.
			totalCandy = Random.Range((int)candyRange.x, (int)candyRange.y);

			GameObject doubleText = GameObject.Find( "DoubleGiftCountText" );

			if( doubleText )
			{
				doubleText.GetComponent<Text>().text = (totalCandy*candyMultiplier*2).ToString();

				CandyReward doubleReward = doubleText.GetComponentInChildren<CandyReward>( true );

				if( doubleReward )
				{
					// Integer division: with 25 candy and a multiplier of 1, the child's range
					// becomes (2,2).
					doubleReward.candyRange = new Vector2( (totalCandy*candyMultiplier/10), (totalCandy*candyMultiplier/10) );
				}
			}
		}


		return totalCandy;

	}
	
	// Use this for initialization
	void Start ()
	{
		Init ();

		// The last ribbon takes the remainder: 25 candy over 3 ribbons emits 8, 8 and 9.
		int candyPerRibbon = totalCandy/pfx.Count;
		int candyLeft = totalCandy;

		if( text )
		{
			if( setTextParent )
			{
				text.transform.parent = UIManager.main.transform;
				text.transform.localScale = Vector3.one;
			}

			text.text = "+" + (totalCandy*candyMultiplier);
			text.Bulge( false );
			
			if( fadeText )
			{
				text.DoFade();
			}
		}

		for( int i = 0; i < pfx.Count; i++)
		{
			if( i == pfx.Count-1 )
			{
				pfx[i].Emit( candyLeft );
			}
			else
			{
				pfx[i].Emit( candyPerRibbon );
			}
			
			candyLeft -= candyPerRibbon;
		}
	}
	

}
