/*
 * Wraps a term that converts implicitly to and from string; turning it into a string translates
 * the term with its right-to-left settings, then applies parameters.
 */
using UnityEngine;

namespace I2.Loc
{
	[System.Serializable]
	public struct LocalizedString
	{
		public string mTerm;

		public bool mRTL_IgnoreArabicFix;
		public int  mRTL_MaxLineLength;
		public bool mRTL_ConvertNumbers;

		public static implicit operator string( LocalizedString s ){
			return s.ToString ();
		}

		public static implicit operator LocalizedString( string term ){
			return new LocalizedString{ mTerm = term };
		}

		public override string ToString ()
		{
			// Flags are inverted here: default false values mean RTL fixing on and numbers
			// ignored.
			string translation = LocalizationManager.GetTermTranslation(mTerm, !mRTL_IgnoreArabicFix, mRTL_MaxLineLength, !mRTL_ConvertNumbers );
			LocalizationManager.ApplyLocalizationParams( ref translation );
			return translation;
		}
	}

}
