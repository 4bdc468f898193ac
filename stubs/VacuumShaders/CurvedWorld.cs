// Stand-in for VacuumShaders Curved World (VacuumShaders.CurvedWorld_Example), written from the game's calls.
namespace VacuumShaders.CurvedWorld_Example
{
	/// <summary>The game only names this namespace in a using line; it calls nothing here.</summary>
	public class CurvedWorld_Example { }
}
