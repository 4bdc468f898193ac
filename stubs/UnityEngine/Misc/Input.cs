// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
	}

	/// <summary>No device: there is no touch and the mouse rests at 0,0 unless the host sets them.</summary>
	public static class Input
	{
		private static Touch[] _touches = new Touch[0];

		public static Vector3 mousePosition { get; set; }

		public static Touch[] touches { get { return _touches; } set { _touches = value ?? new Touch[0]; } }

		public static int touchCount { get { return _touches.Length; } }

		public static Touch GetTouch(int index) { return _touches[index]; }
	}
}
