/*
 * Fills this object with one button per available language, each labelled with its name; SetParent
 * with false keeps the prefab's local layout values.
 */
using UnityEngine;
using I2.Loc;

public class LanguageScreen : MonoBehaviour {
    public GameObject languageButtonPrefab;

    void Start() {
        foreach (var lng in LocalizationManager.GetAllLanguages(true)) {
            var button = GameObject.Instantiate<GameObject>(languageButtonPrefab);
            button.GetComponentInChildren<UnityEngine.UI.Text>().text = lng;
            button.transform.SetParent(transform, false);
        }
    }
}
