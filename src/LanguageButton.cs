/*
 * Switches localization to the language named by the button's own label, if that language is
 * known, then hides the object two levels up.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class LanguageButton : MonoBehaviour {
    public void ChangeLanguage() {
        string lang = GetComponentInChildren<Text>().text;

        if (LocalizationManager.HasLanguage(lang, true, true, true))
            LocalizationManager.CurrentLanguage = lang;

        transform.parent.parent.gameObject.SetActive(false);
    }


}
