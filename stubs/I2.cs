// Stands in for the I2 Localization runtime (namespace I2.Loc): LocalizationManager, the Localize
// component, ILocalizationParamsManager and a minimal LanguageSource. The game's own I2 files
// (src/I2/Loc: LocalizationParamsManager, LocalizedString, ScriptLocalization, SetLanguage,
// SetLanguageDropdown, LocalizeDropdown, RegisterGlobalParameters, AutoChangeCultureInfo) call it.
//
// Data: the language table shipped with the game, <Application.dataPath>/I2Languages.csv, loaded
// lazily on first use (or by UpdateSources). Header: "Key,<Language>,<Language>,..."; one row per
// term; RFC 4180 quoting (quoted fields may hold commas, "" and newlines).
// - The initial language is the player's last choice, kept as the plugin does in PlayerPrefs
//   ("I2 Language"), while the table has it; else the table's first language.
// - A missing term, or an empty cell for the current language, translates to null, as I2 does.
// - Setting CurrentLanguage to an unknown name is ignored; a region suffix ("English (Canada)") is
//   discarded when matching. A change re-localizes every active Localize and raises OnLocalizeEvent.
// - Parameters "{[NAME]}" are replaced by the first non-null value from the Localize object's own
//   ILocalizationParamsManager components, then from ParamManagers (the global ones); names with no
//   value are left as they are.
// - No right-to-left text shaping: IsRight2Left reports the language's direction (from its culture),
//   the RTL arguments of GetTermTranslation are accepted and not applied.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public interface ILocalizationParamsManager
	{
		string GetParameterValue(string Param);
	}

	/// <summary>One loaded language table (the CSV): its language names and, per term, one cell per language.</summary>
	public class LanguageSource
	{
		internal readonly List<string> mLanguages = new List<string>();
		internal readonly Dictionary<string, string[]> mTerms = new Dictionary<string, string[]>();

		internal static LanguageSource FromCsv(string csv)
		{
			var source = new LanguageSource();
			List<List<string>> rows = ParseCsv(csv);
			if (rows.Count == 0)
				return source;

			// Header: the first column is the key column; each further non-empty column is a language.
			List<string> header = rows[0];
			var columns = new List<int>();
			for (int c = 1; c < header.Count; c++)
			{
				string lang = header[c].Trim();
				if (lang.Length == 0 || source.mLanguages.Contains(lang))
					continue;
				source.mLanguages.Add(lang);
				columns.Add(c);
			}

			for (int r = 1; r < rows.Count; r++)
			{
				List<string> row = rows[r];
				string key = row[0].Trim();
				if (key.Length == 0 || source.mTerms.ContainsKey(key))
					continue;
				var cells = new string[columns.Count];
				for (int i = 0; i < columns.Count; i++)
					cells[i] = columns[i] < row.Count ? row[columns[i]] : "";
				source.mTerms[key] = cells;
			}
			return source;
		}

		/// <summary>RFC 4180 rows: ',' separates fields, '"' quotes (with "" for a quote), CR/LF/CRLF end rows.
		/// Rows that are entirely empty are skipped.</summary>
		internal static List<List<string>> ParseCsv(string text)
		{
			var rows = new List<List<string>>();
			var row = new List<string>();
			var field = new StringBuilder();
			bool quoted = false;
			int i = 0, n = text.Length;
			while (i < n)
			{
				char ch = text[i];
				if (quoted)
				{
					if (ch == '"')
					{
						if (i + 1 < n && text[i + 1] == '"') { field.Append('"'); i += 2; continue; }
						quoted = false; i++; continue;
					}
					field.Append(ch); i++; continue;
				}
				if (ch == '"') { quoted = true; i++; continue; }
				if (ch == ',') { row.Add(field.ToString()); field.Clear(); i++; continue; }
				if (ch == '\r' || ch == '\n')
				{
					row.Add(field.ToString()); field.Clear();
					AddRow(rows, row);
					row = new List<string>();
					i += (ch == '\r' && i + 1 < n && text[i + 1] == '\n') ? 2 : 1;
					continue;
				}
				field.Append(ch); i++;
			}
			if (field.Length > 0 || row.Count > 0)
			{
				row.Add(field.ToString());
				AddRow(rows, row);
			}
			return rows;
		}

		static void AddRow(List<List<string>> rows, List<string> row)
		{
			if (row.Count == 1 && row[0].Length == 0)
				return;
			rows.Add(row);
		}
	}

	public static class LocalizationManager
	{
		public delegate void OnLocalizeCallback();
		public static event OnLocalizeCallback OnLocalizeEvent;

		public static List<LanguageSource> Sources = new List<LanguageSource>();
		public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

		internal const string FileName = "I2Languages.csv";

		static string mCurrentLanguage = "";
		static bool mTriedLoading;
		static bool mChangeCultureInfo;

		public static string CurrentLanguage
		{
			get
			{
				InitializeIfNeeded();
				return mCurrentLanguage;
			}
			set
			{
				InitializeIfNeeded();
				string lang = GetSupportedLanguage(value, true);
				if (lang == null || lang == mCurrentLanguage)
					return;
				mCurrentLanguage = lang;
				PlayerPrefs.SetString("I2 Language", lang);
				if (mChangeCultureInfo)
					ApplyCultureInfo();
				LocalizeAll(true);
			}
		}

		public static bool IsRight2Left
		{
			get
			{
				CultureInfo culture = GetCulture(CurrentLanguage);
				return culture != null && culture.TextInfo.IsRightToLeft;
			}
		}

		/// <summary>(Re)loads the language table from Application.dataPath. A missing or unreadable file
		/// leaves Sources empty. Keeps the current language if the table still has it, else the saved one, else the first.</summary>
		public static void UpdateSources()
		{
			mTriedLoading = true;
			Sources.Clear();
			string path = Path.Combine(Application.dataPath ?? "", FileName);
			try
			{
				if (File.Exists(path))
					Sources.Add(LanguageSource.FromCsv(File.ReadAllText(path)));
				else
					Debug.Log("I2 Localization: language table not found: " + path);
			}
			catch (Exception e)
			{
				Debug.Log("I2 Localization: cannot read " + path + ": " + e.Message);
			}

			if (GetSupportedLanguage(mCurrentLanguage, false) == null)
			{
				List<string> languages = GetAllLanguages();
				mCurrentLanguage = GetSupportedLanguage(PlayerPrefs.GetString("I2 Language"), false) ?? (languages.Count > 0 ? languages[0] : "");
				if (mChangeCultureInfo)
					ApplyCultureInfo();
			}
		}

		static void InitializeIfNeeded()
		{
			if (Sources.Count == 0 && !mTriedLoading)
				UpdateSources();
		}

		/// <summary>The table's languages in column order (first source first). No language is disabled here.</summary>
		public static List<string> GetAllLanguages(bool SkipDisabled = true)
		{
			InitializeIfNeeded();
			var result = new List<string>();
			foreach (LanguageSource source in Sources)
				foreach (string lang in source.mLanguages)
					if (!result.Contains(lang))
						result.Add(lang);
			return result;
		}

		public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
		{
			if (Initialize)
				InitializeIfNeeded();
			return GetSupportedLanguage(Language, AllowDiscartingRegion) != null;
		}

		/// <summary>The table's name for a language: the exact name, else (when allowed) the first whose
		/// name without a "(Region)" suffix matches, ignoring case. Null when none.</summary>
		static string GetSupportedLanguage(string Language, bool AllowDiscartingRegion)
		{
			if (string.IsNullOrEmpty(Language))
				return null;
			List<string> languages = new List<string>();
			foreach (LanguageSource source in Sources)
				languages.AddRange(source.mLanguages);
			if (languages.Contains(Language))
				return Language;
			if (!AllowDiscartingRegion)
				return null;
			string wanted = WithoutRegion(Language);
			foreach (string lang in languages)
				if (string.Equals(WithoutRegion(lang), wanted, StringComparison.OrdinalIgnoreCase))
					return lang;
			return null;
		}

		static string WithoutRegion(string Language)
		{
			int paren = Language.IndexOf('(');
			return (paren >= 0 ? Language.Substring(0, paren) : Language).Trim();
		}

		/// <summary>The term's text in the current language; null when the term is missing or its cell is empty.
		/// The right-to-left arguments are accepted and not applied (no RTL shaping here).</summary>
		public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
		{
			InitializeIfNeeded();
			if (string.IsNullOrEmpty(Term) || string.IsNullOrEmpty(mCurrentLanguage))
				return null;
			foreach (LanguageSource source in Sources)
			{
				int index = source.mLanguages.IndexOf(mCurrentLanguage);
				string[] cells;
				if (index < 0 || !source.mTerms.TryGetValue(Term, out cells))
					continue;
				if (!string.IsNullOrEmpty(cells[index]))
					return cells[index];
			}
			return null;
		}

		/// <summary>Replaces each "{[NAME]}" with the value from the global ParamManagers (first non-null wins).</summary>
		public static void ApplyLocalizationParams(ref string translation)
		{
			ApplyLocalizationParams(ref translation, null);
		}

		/// <summary>Same, asking the local object's ILocalizationParamsManager components before the global ones.</summary>
		internal static void ApplyLocalizationParams(ref string translation, GameObject local)
		{
			if (string.IsNullOrEmpty(translation))
				return;
			int from = 0;
			while (from < translation.Length)
			{
				int start = translation.IndexOf("{[", from, StringComparison.Ordinal);
				if (start < 0)
					break;
				int end = translation.IndexOf("]}", start + 2, StringComparison.Ordinal);
				if (end < 0)
					break;
				string name = translation.Substring(start + 2, end - start - 2);
				string value = GetParameterValue(name, local);
				if (value == null)
				{
					from = end + 2;
					continue;
				}
				translation = translation.Substring(0, start) + value + translation.Substring(end + 2);
				from = start + value.Length;
			}
		}

		static string GetParameterValue(string name, GameObject local)
		{
			if (local != null)
			{
				foreach (MonoBehaviour behaviour in local.GetComponents<MonoBehaviour>())
				{
					var manager = behaviour as ILocalizationParamsManager;
					if (manager == null)
						continue;
					string value = manager.GetParameterValue(name);
					if (value != null)
						return value;
				}
			}
			foreach (ILocalizationParamsManager manager in ParamManagers.ToArray())
			{
				if (manager == null || (manager is UnityEngine.Object obj && obj == null))
					continue;
				string value = manager.GetParameterValue(name);
				if (value != null)
					return value;
			}
			return null;
		}

		/// <summary>Re-localizes every enabled Localize on an active object, then raises OnLocalizeEvent.</summary>
		public static void LocalizeAll(bool Force = false)
		{
			foreach (Localize localize in Localize.Active.ToArray())
			{
				if (localize == null)
				{
					Localize.Active.Remove(localize);
					continue;
				}
				localize.OnLocalize(Force);
			}
			OnLocalizeEvent?.Invoke();
		}

		/// <summary>While enabled, the thread's culture follows the current language (set now and on each change).</summary>
		public static void EnableChangingCultureInfo(bool bEnable)
		{
			mChangeCultureInfo = bEnable;
			if (bEnable)
				ApplyCultureInfo();
		}

		static void ApplyCultureInfo()
		{
			CultureInfo culture = GetCulture(mCurrentLanguage);
			if (culture == null)
				return;
			CultureInfo.CurrentCulture = culture;
			CultureInfo.CurrentUICulture = culture;
		}

		static readonly Dictionary<string, CultureInfo> mCultures = new Dictionary<string, CultureInfo>();

		/// <summary>The culture whose English name is the language name (region discarded); null when unknown.</summary>
		static CultureInfo GetCulture(string Language)
		{
			if (string.IsNullOrEmpty(Language))
				return null;
			CultureInfo found;
			if (mCultures.TryGetValue(Language, out found))
				return found;
			string wanted = WithoutRegion(Language);
			try
			{
				foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
					if (string.Equals(culture.EnglishName, wanted, StringComparison.OrdinalIgnoreCase) && culture.Name.Length > 0)
					{
						found = culture;
						break;
					}
			}
			catch (Exception)
			{
				found = null;
			}
			mCultures[Language] = found;
			return found;
		}
	}

	/// <summary>Shows its term's translation (with parameters applied) in the UI Text on its GameObject.
	/// With no term set, the Text's current content is taken as the term. Localizes on OnEnable and Start;
	/// LocalizationManager.LocalizeAll reaches every enabled one on an active object.</summary>
	public class Localize : MonoBehaviour
	{
		internal static readonly List<Localize> Active = new List<Localize>();

		string mTerm;

		[NonSerialized] string mLocalizedLanguage;
		[NonSerialized] string mLocalizedTerm;

		public string Term
		{
			get { return mTerm; }
			set
			{
				mTerm = value;
				OnLocalize(true);
			}
		}

		void OnEnable()
		{
			if (!Active.Contains(this))
				Active.Add(this);
			OnLocalize();
		}

		void Start()
		{
			OnLocalize();
		}

		void OnDisable()
		{
			Active.Remove(this);
		}

		void OnDestroy()
		{
			Active.Remove(this);
		}

		/// <summary>Sets the Text to the translation. Without Force, does nothing when this term was already
		/// shown in the current language. A missing translation leaves the Text unchanged.</summary>
		public void OnLocalize(bool Force = false)
		{
			if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
				return;
			var label = GetComponent<UnityEngine.UI.Text>();
			if (label == null)
				return;
			if (string.IsNullOrEmpty(mTerm))
				mTerm = label.text;
			if (string.IsNullOrEmpty(mTerm))
				return;

			string language = LocalizationManager.CurrentLanguage;
			if (!Force && language == mLocalizedLanguage && mTerm == mLocalizedTerm)
				return;

			string translation = LocalizationManager.GetTermTranslation(mTerm, LocalizationManager.IsRight2Left);
			if (translation == null)
				return;
			LocalizationManager.ApplyLocalizationParams(ref translation, gameObject);
			label.text = translation;
			mLocalizedLanguage = language;
			mLocalizedTerm = mTerm;
		}
	}
}
