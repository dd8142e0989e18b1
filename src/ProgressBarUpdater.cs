/*
 * Animates a progress bar and its labels from initalCount to targetCount after a delay. Start sets
 * the blend below zero, and each Update advances it and writes the interpolated count to the bar
 * and to one or two formatted labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarUpdater : MonoBehaviour
{
    public Text countText;
    public Text countText2;

    public ProgressBar progressBar;

    public string textFormat = "{0}/{1}";
    public string textFormat2 = string.Empty;

    public int initalCount;
    public int targetCount;

    public float blendSpeed = 1f;
    public float delay = 0.5f;

    private float blendAmt;
    private float count;

    public bool setCountTextPosition;

    private void Start()
    {
        count = initalCount;

        // Starting at -delay * blendSpeed makes the blend reach zero after delay seconds. Lerp
        // clamps t, so the count holds at initalCount until then; for example, delay 0.5 and speed
        // 1 gives -0.5.
        blendAmt = -delay * blendSpeed;
    }

    void Update()
    {
        blendAmt += Time.deltaTime * blendSpeed;
        count = Mathf.Lerp(initalCount, targetCount, blendAmt);

        progressBar.Value = count;

        if (setCountTextPosition)
        {
            // The label switches sides once the count reaches 55% of the bar's maximum.
            if (count < progressBar.maxValue * 0.55f)
            {
                countText.alignment = TextAnchor.MiddleRight;
            }
            else
            {
                countText.alignment = TextAnchor.MiddleLeft;
            }
        }


        // {0} is the truncated count, {1} the target and {2} the remainder clamped to [0,
        // maxValue]. For example, count 3.7 with max 10 gives 3 and 6.
        countText.text = string.Format(textFormat, (int)count, targetCount, (int)Mathf.Clamp(progressBar.maxValue - count, 0, progressBar.maxValue));

        if (countText2)
        {
            countText2.text = string.Format(textFormat2, (int)count, targetCount, (int)Mathf.Clamp(progressBar.maxValue - count, 0, progressBar.maxValue));
        }


    }

}
