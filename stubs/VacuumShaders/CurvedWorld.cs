// Stand-in for VacuumShaders Curved World (VacuumShaders.CurvedWorld_Example), written from the game's calls.
using UnityEngine;

namespace VacuumShaders.CurvedWorld_Example
{
	/// <summary>The curved-world shader examples are visual only; this component does nothing.</summary>
	public class CurvedWorld_Example : MonoBehaviour { }
}
