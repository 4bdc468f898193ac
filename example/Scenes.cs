// The start: the code that builds each of the game's scenes when it is loaded.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	public static class Scenes
	{
		/// <summary>Registers the scene builders with the engine stand-in: 0 the splash, 1 the city, the PvP map, the moon base.</summary>
		public static void Register()
		{
			SceneManager.RegisterScene(0, "Splash", () => Debug.LogWarning("The splash scene waits for the game classes"));
		}
	}
}
