// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects), written from the game's calls.
namespace UnityStandardAssets.ImageEffects
{
	/// <summary>The game only names this namespace in a using line; it calls nothing here.</summary>
	public class BlurOptimized { }
}
