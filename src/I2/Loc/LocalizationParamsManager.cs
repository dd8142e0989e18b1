/*
 * Stores named parameter values in a serialized list for localization lookups. Setting a value can
 * re-run the Localize component on the same object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
	{
		[System.Serializable]
		public struct ParamValue
		{
			public string Name;
			public string Value;
		}

		[SerializeField]
		public List<ParamValue> _Params = new List<ParamValue>();

		/// <summary>
		/// A linear search returns the first matching value, or null when the name is absent or the
		/// list is null.
		/// </summary>
		public string GetParameterValue(string ParamName)
		{
			if (_Params!=null)
			{
				for (int i = 0, imax=_Params.Count; i<imax; ++i)
					if (_Params[i].Name==ParamName)
						return _Params[i].Value;
			}
			return null;
		}

		public void SetParameterValue(string ParamName, string ParamValue, bool localize=true)
		{
			bool found = false;
			// Entries are structs, so each one is copied, changed and written back to the list.
			for (int i = 0, imax=_Params.Count; i<imax; ++i)
				if (_Params[i].Name==ParamName)
				{
					var param = _Params[i];
					param.Value = ParamValue;
					_Params[i] = param;
					found = true;
					break;
				}
			if (!found)
				_Params.Add( new ParamValue{Name=ParamName,Value=ParamValue} );

		    // With localize true, the same object's Localize component is refreshed immediately.
		    if (localize)
		        OnLocalize();
		}

	    public void OnLocalize()
	    {
	        Localize loc = GetComponent<Localize>();
	        if (loc != null)
                loc.OnLocalize(true);
	    }
	}
}
