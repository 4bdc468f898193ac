// Stand-in for UniAndroidPermission, written from the game's calls.
using System.Collections.Generic;

public enum AndroidPermission { WRITE_EXTERNAL_STORAGE }

/// <summary>Every permission is granted; each question is recorded in <see cref="Asked"/>.</summary>
public class UniAndroidPermission
{
	public static readonly List<AndroidPermission> Asked = new List<AndroidPermission>();

	public static bool IsPermitted(AndroidPermission permission)
	{
		Asked.Add(permission);
		return true;
	}
}
