// Stand-in for DitzeGames.Effects, written from the game's calls.
using UnityEngine;

namespace DitzeGames.Effects
{
	/// <summary>Camera shake: visual only, so it does nothing here.</summary>
	public class CameraEffects : MonoBehaviour
	{
		public static void ShakeOnce(float duration = 0.5f, float speed = 10f) { }
	}
}
