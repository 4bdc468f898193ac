/*
 * Builds a new CountryInfo for an ISO code, with the flag loaded from Resources/FlagsISO and the
 * translated country name, falling back to the code itself when no translation exists.
 */
using I2.Loc;
using UnityEngine;

public static class CountryInfoProvider
{
	public static CountryInfo GetInfo(string isoCode)
	{
		string value;
		if (LocalizationManager.TryGetTermTranslation("Countries/" + isoCode, out value))
		{
			return new CountryInfo
			{
				Flag = Resources.Load<Sprite>("FlagsISO/" + isoCode),
				LocalizedName = value
			};
		}
		return new CountryInfo
		{
			Flag = Resources.Load<Sprite>("FlagsISO/" + isoCode),
			LocalizedName = isoCode
		};
	}
}
