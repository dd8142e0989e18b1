/*
 * On enable, fills a UI Dropdown with all known languages and selects the current one; picking an
 * option sets the current language.
 */
using UnityEngine;

namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/SetLanguage Dropdown")]
	public class SetLanguageDropdown : MonoBehaviour
	{
		void OnEnable()
		{
			var dropdown = GetComponent<UnityEngine.UI.Dropdown>();
			if (dropdown==null) return;

			var CurLang = LocalizationManager.CurrentLanguage;
			
			// Sources are loaded first if none are registered, so languages can be listed.
			if (LocalizationManager.Sources.Count == 0)
				LocalizationManager.UpdateSources();
			
			var Languages = LocalizationManager.GetAllLanguages();
			dropdown.ClearOptions();
			dropdown.AddOptions(Languages);
			
			// If the current language is not in the list, IndexOf gives -1.
			dropdown.value = Languages.IndexOf(CurLang);
			
			// Removing before adding keeps a single listener across repeated enables.
			dropdown.onValueChanged.RemoveListener(OnValueChanged);
			dropdown.onValueChanged.AddListener(OnValueChanged);
		}
		
		void OnValueChanged(int index)
		{
			var dropdown = GetComponent<UnityEngine.UI.Dropdown>();
			// A negative index falls back to the first option.
			if (index<0) {
				index=0;
				dropdown.value=index;
			}
			LocalizationManager.CurrentLanguage = dropdown.options[index].text;
		}
	}
}
