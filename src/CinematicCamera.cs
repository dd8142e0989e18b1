/*
 * Moves the camera toward a target transform and eases its field of view toward a value derived
 * from the screen's aspect ratio, copying it to an optional sub-camera. It also adds a roll shake
 * that fades out. While the main player is dead, the update runs in FixedUpdate with the fixed
 * step and the death speed. Otherwise it runs in LateUpdate with unscaled time, so it keeps moving
 * when the time scale is zero.
 */
using UnityEngine;

public class CinematicCamera : MonoBehaviour {

    public Transform target;
    Camera cam;
    public Camera subCam;
    public float speed = 2f;
    public float deathSpeed = 10f;

    public float delay = 1f;

    int lastWidth, lastHeight;

    public float targetFOV = 60f;

    float shaking, shakeDuration;
    float shakeIntensity = 1f, lastShakeTime = -1f, shakeDelay = 0.1f;
    Vector3 shakeTranslation = Vector3.zero;
    float shakeRotation = 1f;

	void Start () {
        cam = GetComponent<Camera>();
        // This value is replaced on the first DoUpdate, because lastWidth and lastHeight start at
        // 0 and so always differ from the screen size.
        targetFOV = cam.fieldOfView;
	}

    public void Shake(float duration=0.5f, float intensity=10f, float shakeDelay=0.1f, float rotation=1f, Vector3 translation = new Vector3()) {
        shakeIntensity = intensity;
        this.shakeDelay = shakeDelay;
        shaking = duration;
        shakeDuration = duration;
        shakeTranslation = translation;
        shakeRotation = rotation;
    }

    void FixedUpdate() {
        if(Player.mainPlayer != null && Player.mainPlayer.dead) {
            DoUpdate(Time.fixedDeltaTime, true);
        }
    }

	void LateUpdate () {
        if(Player.mainPlayer == null || !Player.mainPlayer.dead) {
            DoUpdate(Time.unscaledDeltaTime);
        }
	}

    void DoUpdate(float dTime, bool isDead=false) {
        if(lastWidth != Screen.width || lastHeight != Screen.height) {
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            // At 1920×1080 this gives 30 + 60 × 0.5625 = 63.75; at 1080×1920 it gives about 136.7,
            // which is clamped to 120.
            targetFOV = Mathf.Clamp(30f + 60f * ((float)Screen.height / (float)Screen.width), 60f, 120f);
        }

        // During the delay nothing moves, but the field-of-view target still follows resolution
        // changes.
        if(delay > 0f) {
            delay -= dTime;
            return;
        }

        if(Mathf.Abs(targetFOV - cam.fieldOfView) > 0.001f) {

            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, targetFOV, dTime * 3f);
            cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, targetFOV, dTime * 2f);
            if(subCam != null) {
                subCam.fieldOfView = cam.fieldOfView;
            }
        }

        if(Vector3.Distance(transform.position, target.position) > 0.001f) {
            if(isDead) {
                // The death speed replaces speed for good, so it stays in effect after the player
                // is no longer dead.
                speed = deathSpeed;
            }
            transform.position = Vector3.Lerp(transform.position, target.position, speed * dTime);
            transform.position = Vector3.MoveTowards(transform.position, target.position, speed * 0.2f * dTime);
            // Rotation is corrected only while the position still differs, so it stops changing
            // once the camera reaches the target position.
            if(Quaternion.Angle(transform.rotation, target.rotation) > 0.001f) {
                transform.rotation = Quaternion.Lerp(transform.rotation, target.rotation, speed * dTime * 2f);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, target.rotation, dTime);
            }
        }

        // The countdown always uses unscaled time. After the initial delay, a roll kick is applied
        // at most every 0.015 s, scaled by the time left. With intensity 10, rotation 1 and 0.3 s
        // left, a kick is up to ±3 degrees, and the follow code pulls it back.
        if(shaking > 0f) {
            shaking -= Time.unscaledDeltaTime;
            if(shaking <= shakeDuration - shakeDelay) {
                if(Time.unscaledTime - lastShakeTime > 0.015f) {
                    lastShakeTime = Time.unscaledTime;
                    if(shakeTranslation.magnitude > 0f) {
                        transform.position += new Vector3(shakeTranslation.x * Random.Range(-1f, 1f), shakeTranslation.y * Random.Range(-1f, 1f), shakeTranslation.z * Random.Range(-1f, 1f));
                    }
                    transform.rotation *= Quaternion.Euler(0f, 0f, shakeRotation * Random.Range(-1f, 1f) * shaking * shakeIntensity);
                }
            }            
        }
	}
}
