namespace Da
{
	/// <summary>Build indices of the scenes the game loads by name here (0 is the splash, 1 the main city).</summary>
	public enum Scenes
	{
		Map = 2,
		Moon = 3
	}
}
