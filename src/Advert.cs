/*
 * Shows a rewarded video ad through Unity Ads behind a dimmed background and runs a callback. Show
 * activates the object, stores the callback and starts loading. Update polls readiness and toggles
 * activationObjects to match it. Once an ad is ready it mutes audio, pauses time and shows the ad;
 * if five unscaled seconds pass first, it shows internetRequiredWindow instead. The result handler
 * runs the callback only for a finished view, then restores volume and time scale. The background
 * fades up to 0.2 alpha while loading or showing and fades out afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.Advertisements;

public class Advert : MonoBehaviour {
	public List<GameObject> activationObjects = new List<GameObject>();
	public static bool loading;
	public static bool showingAdvert = false;
	private Color backgroundColor = Color.black;
	private bool ready;
	private Image image;
	public GameObject internetRequiredWindow;
	private float loadingStartTime;
	private Action callback;

	public static bool AdvertReady { get { return Advertisement.IsReady ("rewardedVideo"); } }
		
	public static void Init () {
		if (!Advertisement.isInitialized) {
			print("Advertisement.Initialize");
			Advertisement.Initialize("YOUR_GAME_ID", false);
		}
	}

	void Start () {

	}

	public void Show (Action callback = null) {
		gameObject.SetActive(true);
		this.callback = callback;
		loading = true;
		image = GetComponent<Image>();
		EnableBackground(true);
		backgroundColor.a = 0;
		image.color = backgroundColor;
		loadingStartTime = Time.unscaledTime;
	}

	void EnableBackground (bool enable) {
		image.enabled = enable;
	}
	
	public void Update () {
		// ready latches true and is cleared only after an ad closes.
		if (!ready) {
			ready = AdvertReady;
		}

		foreach (GameObject g in activationObjects) {
			if (ready && !g.activeSelf) {
				g.SetActive(true);
			} else if (!ready && g.activeSelf) {
				g.SetActive(false);
			}
		}


		if (loading) {
			if (ready) {
				float oldVolume = AudioListener.volume;
				AudioListener.volume = 0;
				// Unscaled time is used throughout because time scale is 0 while the ad plays.
				Time.timeScale = 0;
				showingAdvert = true;
				internetRequiredWindow.SetActive(false);
				loading = false;
				Advertisement.Show("rewardedVideo", new ShowOptions { resultCallback = result => {
						Debug.Log("Advert closed: '" + result.ToString() + "'");
						if (result.ToString() == "Failed") {
						} else if (result.ToString() == "Skipped") {
						} else if (result.ToString() == "Finished") {
							if (callback != null) {
								callback();
							}
						}
						showingAdvert = false;
						AudioListener.volume = oldVolume;
						Time.timeScale = GameManager.timeScale;
						// Keeps the physics step in proportion to time scale; e.g. a time scale of
						// 0.5 gives 0.01 seconds.
						Time.fixedDeltaTime = Time.timeScale * 0.02f;
						ready = false;
					}
				});
			} else if (Time.unscaledTime - loadingStartTime > 5) {
				//Failed to load
				loading = false;
				internetRequiredWindow.SetActive(true);
			}
		}

		if (image.enabled) {
			if (!showingAdvert && !loading) {
				backgroundColor.a -= Time.unscaledDeltaTime * 2;
				if (backgroundColor.a < 0) {
					EnableBackground(false);
				} else {
					image.color = backgroundColor;
				}
			} else {
				backgroundColor.a += Time.unscaledDeltaTime;
				if (backgroundColor.a > 0.2f) {
					backgroundColor.a = 0.2f;
				}
				image.color = backgroundColor;
			}
		}
	}
}
