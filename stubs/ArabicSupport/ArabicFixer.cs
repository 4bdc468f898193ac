// Stand-in for ArabicSupport, written from the game's calls.
namespace ArabicSupport
{
	/// <summary>The game only names this namespace in using lines; it calls nothing here.</summary>
	public static class ArabicFixer { }
}
