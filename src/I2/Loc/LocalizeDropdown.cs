/*
 * Keeps a UI Dropdown's options filled with translations of _Terms. The options are rebuilt on
 * start, on enable and on every localization event until the component is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;


namespace I2.Loc
{
	[AddComponentMenu("I2/Localization/Localize Dropdown")]
	public class LocalizeDropdown : MonoBehaviour
	{
		public List<string> _Terms = new List<string>();

		public void Start ()
		{
			LocalizationManager.OnLocalizeEvent += OnLocalize;
			OnLocalize ();
		}
		
		public void OnDestroy()
		{
			LocalizationManager.OnLocalizeEvent -= OnLocalize;
		}

		void OnEnable()
		{
			OnLocalize ();
		}
		
		public void OnLocalize ()
		{
			// Disabled or inactive objects, and states with no current language, are skipped.
			if (!enabled || gameObject==null || !gameObject.activeInHierarchy)
				return;

			if (string.IsNullOrEmpty(LocalizationManager.CurrentLanguage))
				return;

			UpdateLocalization ();
		}
		
		public void UpdateLocalization ()
		{
			var dropdown = GetComponent<UnityEngine.UI.Dropdown>();
			if (dropdown==null) return;
			
			// The options are rebuilt from scratch in _Terms order; RefreshShownValue updates the
			// caption to the new text.
			dropdown.options.Clear ();
			foreach (string Term in _Terms)
			{
				string translation = LocalizationManager.GetTermTranslation(Term);
				dropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(translation));
			}
			dropdown.RefreshShownValue();
		}
	}
}
