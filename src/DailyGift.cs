using System;
using UnityEngine;

using UnityEngine.UI;

public class DailyGift : MonoBehaviour {
    public GameObject rewardObject;

    public void GiveReward() {
        // Minutes since 2000-01-01, stored as a float, so precision is limited to a few minutes.
        float currTime = (float)(System.DateTime.Now - new DateTime(2000, 1, 1)).TotalMinutes;
        // On the first gift ever the payout is fixed at 25 candy, and the stamp is pushed 1435
        // minutes back, so the next gift is ready about 5 minutes later, not a day later.
        if (PlayerPrefs.GetFloat("lastGift", 0) <= 0) {
            rewardObject.GetComponent<CandyReward>().candyRange = new Vector2(25, 25);
            currTime -= 1435;
        }

        PlayerPrefs.SetFloat("lastGift", currTime);
        rewardObject.gameObject.SetActive(true);
        GetComponent<Button>().interactable = false;
        Notifications.GiftNotification();
    }
}
