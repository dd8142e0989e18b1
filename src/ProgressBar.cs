using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ProgressBar : MonoBehaviour {

	public float maxValue = 100;
	public float lerpSpeed = 3;
	public float blendSpeed = 20;
    public bool invert = false;

	public UnityEvent OnMaxCallback;
	public Color targetColor;
	public Color glowColor = Color.white;
	public float minSize = 36;

	private Image image;
	private RectTransform parentTrans;
	private Color baseColor;
	private Vector2 targetSize;
	private float glowAmt;

	private float value = 50;
	public float Value {
		get {
			return value;
		}
		set {
			// Clamps the incoming value to 0..maxValue before storing it, so the max check at the
			// end also catches values passed above the maximum.
			value = Mathf.Clamp(value, 0, maxValue);
			this.value = value;
            // Keeps the divisor positive so the percent below has no division by zero.
            if (maxValue<=0) maxValue = 0.00001f;
            float percent = Mathf.Clamp01(value / maxValue); //calc percent
            if (!invert) 
                percent = 1f-percent;
			RectTransform baseTrans = GetComponent<RectTransform> ();
			Vector2 showSize = baseTrans.sizeDelta;
			if (parentTrans == null) {
                parentTrans = transform.parent.GetComponent<RectTransform>();
			}
			Vector2 maxSize = parentTrans.sizeDelta;

            // Turns the fill into a negative sizeDelta width relative to the parent: parent 200
            // wide, value 25 of 100, not inverted gives percent 0.75 and width -150; the minSize
            // floor of -164 leaves it at -150.
            float width = -maxSize.x * percent;
			if (width > -baseTrans.anchoredPosition.x * 2) width = -baseTrans.anchoredPosition.x * 2;
			if (width < -maxSize.x + minSize) width = -maxSize.x + minSize;
			
			targetSize = new Vector2 (width, showSize.y);

			// Fires the callback once when the bar reaches maxValue, then clears it so later sets
			// at max do nothing.
			if(OnMaxCallback!=null && value == maxValue) {
				OnMaxCallback.Invoke ();
				OnMaxCallback = null;
			}
		}
	}

	void Start () {
		parentTrans = transform.parent.GetComponent<RectTransform>();
		image = GetComponent<Image>();
		baseColor = image.color;
		targetColor = baseColor;
		Value = value;
	}

	/// <summary>
	/// Unscaled time keeps the animation running when the time scale is zero.
	/// </summary>
	void Update () {
		Vector2 showSize = GetComponent<RectTransform> ().sizeDelta;

		if (maxValue > 0 && Vector3.Distance (showSize, targetSize) > 0) {
			// Lerp eases the size toward the target, and MoveTowards adds a steady minimum step so
			// the size reaches the target exactly.
			showSize = Vector2.Lerp (showSize, targetSize, Time.unscaledDeltaTime * lerpSpeed);
			showSize = Vector2.MoveTowards (showSize, targetSize, Time.unscaledDeltaTime * blendSpeed);
			
			GetComponent<RectTransform> ().sizeDelta = showSize;

			glowAmt = Mathf.MoveTowards (glowAmt, 1, 6 * Time.unscaledDeltaTime);

			baseColor = Color.Lerp (baseColor, targetColor, Time.unscaledDeltaTime * 3);

			image.color = Color.Lerp (baseColor, glowColor, glowAmt);
		
        }
        else if (image.color != targetColor) {
            glowAmt = Mathf.MoveTowards(glowAmt, 0, 5 * Time.unscaledDeltaTime);

            baseColor = Color.Lerp(baseColor, targetColor, Time.unscaledDeltaTime * 3);

            image.color = Color.Lerp(baseColor, glowColor, glowAmt);

        }


    }

}
