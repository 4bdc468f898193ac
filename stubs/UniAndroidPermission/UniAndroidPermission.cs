// Stand-in for UniAndroidPermission, written from the game's calls.

public enum AndroidPermission { WRITE_EXTERNAL_STORAGE }

/// <summary>Every permission is granted.</summary>
public class UniAndroidPermission
{
	public static bool IsPermitted(AndroidPermission permission) => true;
}
