using UnityEngine;

public static class CurrentBundleVersion
{
	/// <summary>
	/// Reads the integer from the ver text resource, 0 when it is absent; int.Parse throws on
	/// non-numeric text.
	/// </summary>
	public static int Version
	{
		get
		{
			var res = Resources.Load<TextAsset>("ver");
			if(res == null)
				return 0;
			return int.Parse(res.text);
		}
	}
}
