/*
 * Turns a running combo count into on-screen feedback. SetCount picks the highest tier reached
 * from effects and replays the counter and tier animations. It fires the tier's unlock particles
 * and candy reward only on the call where the count first crosses that tier. lastCount carries the
 * previous count between calls so that crossing can be detected, and in the first tutorial round a
 * tick replaces the number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class ComboEffect : MonoBehaviour {
    [Serializable]
    public class ComboTierElement {
        public GameObject effect;
        public GameObject unlock;
        public int requiredCount = 0;
        public int candyEarned = 1;
    }

    public TextMesh countText;
    public TextMesh countText2;
    public GameObject tick;
    public List<ComboTierElement> effects;
    ComboTierElement currentEffect = null;
    int lastCount = 0;

    bool firstBounce = true;

    public int SetCount(int count) {
        int earnedCandy = 0;
        currentEffect = null;
        // The loop stops at the first tier whose requiredCount exceeds count, so with tiers in
        // ascending order it keeps the highest tier reached; tiers at 0, 5 and 10 with count 7
        // give the tier at 5.
        foreach (ComboTierElement e in effects)
        {
            if (e.requiredCount > count) break;

            currentEffect = e;
        }
        if (currentEffect != null) {
            if (UIManager.TutorialEnabled && UIManager.RoundNumber < 1) {
                // The first qualifying call in the tutorial round returns 0 before lastCount is
                // updated and changes nothing on screen.
                if (firstBounce) {
                    firstBounce = false;
                    return 0;
                }
                countText.text = string.Empty;
                countText2.text = string.Empty;
                tick.gameObject.SetActive(true);
            }
            else {
                countText.text = count.ToString();
                countText2.text = countText.text;
                tick.gameObject.SetActive(false);
            }
            countText.gameObject.SetActive(true);
            countText.gameObject.GetComponent<Animation>()["ComboCounter"].time = 0;
            countText.gameObject.GetComponent<Animation>().Play("ComboCounter");
            currentEffect.effect.SetActive(true);
            currentEffect.effect.GetComponent<Animation>()["Combo1"].time = 0;
            currentEffect.effect.GetComponent<Animation>().Play("Combo1");
            // The reward is paid only on crossing: lastCount 4, count 5 and a tier at 5 pay
            // candyEarned, but a following call with 6 has lastCount 5, which is not below 5, so
            // it pays 0.
            if (lastCount < currentEffect.requiredCount) {
                if (currentEffect.unlock) {
                    currentEffect.unlock.SetActive(true);
                    currentEffect.unlock.GetComponent<ParticleSystem>().time = 0;
                    currentEffect.unlock.GetComponent<ParticleSystem>().Play(true);
                }
                earnedCandy = currentEffect.candyEarned;
            }
        }
        else {
            countText.gameObject.SetActive(false);
        }
        lastCount = count;
        return earnedCandy;
    }
}
