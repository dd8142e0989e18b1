/*
 * Holds the settings toggles backed by PlayerPrefs. Start reads the saved values, stored as 1 or
 * 0, into the toggles. Each write-only property forwards its value to GameManager.main and saves
 * it. A logged-in social session is shown in the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsScreen : MonoBehaviour
{
    public Toggle soundToggle;
    public Toggle musicToggle;
    public Toggle notificationsToggle;

    public Text socialLoginText;

    public bool SoundMuted
    {
        set
        {
            GameManager.main.ToggleSound(value);
            PlayerPrefs.SetInt("SettingSoundMuted", value ? 1 : 0);
        }
    }

    static float lastSoundLevel;

    public bool MusicMuted
    {
        set
        {
            GameManager.main.ToggleMusic(value);
            PlayerPrefs.SetInt("SettingMusicMuted", value ? 1 : 0);
        }
    }

    static float lastMusicLevel;

    public bool NotificationsDisabled
    {
        set
        {
            GameManager.main.ToggleNotifications(value);
            PlayerPrefs.SetInt("SettingNotificationsDisabled", value ? 1 : 0);
        }
    }

    void Start()
    {
        // Assigning isOn fires a toggle's change event when the value differs, so any listener
        // bound to the properties re-applies the saved setting.
        soundToggle.isOn = PlayerPrefs.GetInt("SettingSoundMuted", 0) == 1;
        musicToggle.isOn = PlayerPrefs.GetInt("SettingMusicMuted", 0) == 1;
        notificationsToggle.isOn = PlayerPrefs.GetInt("SettingNotificationsDisabled", 0) == 1;

        if (SocialManager.IsAuthenticated())
        {
            socialLoginText.text = "Logged In";
        }
    }
}
