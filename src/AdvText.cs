/*
 * Wraps a UI Text on the same object with typewriter printing, a pulse effect and a timed fade.
 * Init caches the Text, the pulse transform's scale and the starting colour. It runs from Start
 * and from each public setter, so calls made before Start still work. SetText either restarts
 * printing from empty, with Update adding one character per printInterval and the next one shown
 * in white, or merges the new text, showing changed characters in white until Update swaps in the
 * plain text. Bulge and DoFade only set state that Update animates each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdvText : MonoBehaviour {

	public float printInterval = 0.05f;
	public bool incrementalPrinting;
	string currentText = string.Empty;
	string targetText = string.Empty;
	Color baseColor;
	public float maxBulge = 0.4f;
	public float bulgeSpeed = 3;
	public Color bulgeColor = Color.white;
	private int charNum;
	private float lastPrintTime;
	public float fadeSpeed = 1;
	private bool textNeedsUpdate;
	private float bulgeAmt;
	private float bulgeScale = 1;
	public Transform bulgeTransform;
	public float fadeAfter;
	private float fadeStartTime;

	public string text {
		get {
			return textComponent.text;
		}
		set {
			SetText(value, false);
		}
	}

	public Color color {
		get {
			return textComponent.color;
		}
		set {
			textComponent.color = value;
		}
	}

	private Vector3 defaultScale;

	private Text textComponent;

	bool initialized;
	void Init () {
		if (!initialized) {
			textComponent = GetComponent<Text>();
			if (bulgeTransform == null) {
				bulgeTransform = transform;
			}
			defaultScale = bulgeTransform.localScale;
			baseColor = color;
			initialized = true;
			currentText = textComponent.text;
			targetText = currentText;
			// One past the end, so the incremental loop in Update adds nothing to the text already
			// on screen.
			charNum = targetText.Length+1;
		}
	}

	void Start () {
		Init();
	}

	void OnEnable () {
		lastPrintTime = Time.time;
	}

	/// <summary>
	/// Sets bulgeAmt to 2 to replay the whole pulse, or raises it to at least 1 so a running pulse
	/// jumps to its peak without restarting.
	/// </summary>
	public void Bulge (bool forceStart = false, float scale = 1) {
		if (forceStart) {
			bulgeAmt = 2;
		} else {
			bulgeAmt = Mathf.Max(1, bulgeAmt);
		}
		bulgeScale = scale;
	}

	void Update () {

		// Ends the white highlight left by a merge in SetText once printInterval has passed since
		// that call.
		if (textNeedsUpdate && Time.time - lastPrintTime > printInterval) {
			textComponent.text = targetText;
			textNeedsUpdate = false;
		}

		if (bulgeAmt > 0) {
			// With bulgeScale above 1 the amount never decays, so the pulse holds until Bulge is
			// called with a smaller scale. From 2 down to 1 it falls five times faster, giving a
			// quick rise and a slower settle.
			if (bulgeScale <= 1) {
				if(bulgeAmt > 1) {
					bulgeAmt -= Time.deltaTime * bulgeSpeed / bulgeScale * 5;
				} else {
					bulgeAmt -= Time.deltaTime * bulgeSpeed / bulgeScale;
				}
			}

			if (bulgeAmt > 0) {
				// Peaks at 1 when bulgeAmt is 1 and is 0 at 0 and 2; e.g. bulgeAmt 1.5 gives cAmt
				// 0.5 and, with maxBulge 0.4 and bulgeScale 1, a scale factor of 1.2.
				float cAmt = 1-Mathf.Abs(1-bulgeAmt);
				color = Color.Lerp(baseColor, bulgeColor, cAmt);
				float s = 1 + cAmt * maxBulge * bulgeScale;
				bulgeTransform.localScale = defaultScale * s;
			} else {
				color = baseColor;
				bulgeTransform.localScale = defaultScale;
			}
		}

		// Catches up several characters in one frame when frames are longer than printInterval;
		// adding the interval instead of taking the current time keeps the pace steady.
		while (incrementalPrinting && targetText.Length > 0 && Time.time - lastPrintTime > printInterval) {
			lastPrintTime += printInterval;
			if (targetText.Length > charNum) {
				currentText += targetText[charNum];
				charNum++;
				textComponent.text = currentText;

				if (charNum < targetText.Length) {
					textComponent.text += "<color=#ffffffff>" + targetText[charNum] + "</color>";
				}
			}
		}

		// A fadeStartTime of 0 means no fade is running; it is reset to 0 once alpha reaches 0,
		// after a delay of fadeAfter seconds.
		if (fadeStartTime > 0 && Time.time - fadeStartTime > fadeAfter) {
			Color c = textComponent.color;
			c.a -= Time.deltaTime * fadeSpeed;
			if (c.a <= 0) {
				c.a = 0;
				fadeStartTime = 0;
				textComponent.color = c;
			} else {
				textComponent.color = c;
			}
		}
	}

	public void DoFade () {
		Init();
		fadeStartTime = Time.time;
		Color c = textComponent.color;
		c.a = 1;
		textComponent.color = c;
	}

	/// <summary>
	/// Shows the text at once and sets charNum to its length, so incremental printing has nothing
	/// left to add.
	/// </summary>
	public void ReplaceText (string text) {
		Init();
		currentText = text;
		targetText = text;
		charNum = currentText.Length;
		if (textComponent) {
			textComponent.text = text;
		}
	}

	public void SetText (string text, bool clear = true) {
		// ReplaceText sets targetText to text, so the comparison below fails and neither clearing
		// nor merging happens.
		if (!incrementalPrinting) {
			ReplaceText(text);
		}
		Init();
		if (this.targetText != text) {
			lastPrintTime = Time.time;
			if (clear) {
				charNum = 0;
				currentText = string.Empty;
				textComponent.text = currentText;
			}
			else {
				//Merge:
				string oldText = currentText;
				ReplaceText(text);
				string mergedtext = string.Empty;
				// Compares position by position with the previously shown text; e.g. old "Score 9"
				// and new "Score 10" keep the first six characters plain and wrap '1' and '0' in
				// white.
				for (int i = 0; i < currentText.Length; i++) {
					if (i < oldText.Length && currentText[i] == oldText[i]) {
						mergedtext += currentText[i];
					} else {
						mergedtext += "<color=#ffffffff>" + currentText[i] + "</color>";
					}

				}

				textComponent.text = mergedtext;
				textNeedsUpdate = true;
			}
			this.targetText = text;
		}
	}
}
