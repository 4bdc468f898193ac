// Stand-in for SimpleJSON, written from the game's calls.
namespace SimpleJSON
{
	/// <summary>The game only names this namespace in using lines; it calls nothing here.</summary>
	public class JSONNode { }
}
