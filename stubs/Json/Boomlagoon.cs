// Stand-in for Boomlagoon.JSON, written from the game's calls.
namespace Boomlagoon.JSON
{
	/// <summary>The game only names this namespace in a using line; it calls nothing here.</summary>
	public class JSONObject { }
}
