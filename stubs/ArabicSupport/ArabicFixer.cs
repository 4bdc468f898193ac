// Stand-in for ArabicSupport, written from the game's calls.
namespace ArabicSupport
{
	/// <summary>Right-to-left shaping is a matter of drawing; the text comes back unchanged.</summary>
	public static class ArabicFixer
	{
		public static string Fix(string str) => str;
		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers) => str;
	}
}
