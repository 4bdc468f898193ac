// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
namespace UnityEngine
{
	/// <summary>Keeps whether it plays (children follow when asked); particles are not simulated, so emitting or clearing them has nothing to change.</summary>
	public class ParticleSystem : Component
	{
		private bool _playing;

		public bool isPlaying { get { return _playing; } }

		public void Play(bool withChildren = true) { ForEach(withChildren, p => p._playing = true); }

		public void Stop(bool withChildren = true) { ForEach(withChildren, p => p._playing = false); }

		public void Clear(bool withChildren = true) { }

		public void Emit(int count) { }

		private void ForEach(bool withChildren, System.Action<ParticleSystem> act)
		{
			if (!withChildren) { act(this); return; }
			foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) act(p);
		}
	}

	/// <summary>A clip; blank placeholder clips last 0 seconds.</summary>
	public class AnimationClip : Object
	{
		public float length { get; internal set; }
	}

	/// <summary>Nothing is animated: Play starts nothing and reports success.</summary>
	public class Animation : Behaviour
	{
		[SerializeField] private AnimationClip m_Clip;

		public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }

		public bool Play(string animation) { return true; }
	}
}
