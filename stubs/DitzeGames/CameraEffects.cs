// Stand-in for DitzeGames.Effects, written from the game's calls.
namespace DitzeGames.Effects
{
	/// <summary>The game only names this namespace in a using line; it calls nothing here.</summary>
	public class CameraEffects { }
}
