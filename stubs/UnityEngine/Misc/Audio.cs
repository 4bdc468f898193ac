// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
namespace UnityEngine
{
	/// <summary>A clip; blank placeholder clips last 0 seconds.</summary>
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	/// <summary>
	/// Plays nothing aloud but keeps time: after Play (or PlayDelayed) it is playing until its clip's
	/// length has passed in real time, or until Stop/Pause when it loops.
	/// </summary>
	public class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_Clip;
		[SerializeField] private float m_Volume = 1f;
		[SerializeField] private bool m_Loop, m_Mute, m_BypassEffects;
		[SerializeField] private bool m_PlayOnAwake = true;
		private bool _playing, _paused;
		private float _startedAt, _pausedAt;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		public bool bypassEffects { get { return m_BypassEffects; } set { m_BypassEffects = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

		private static float Now { get { return Time.realtimeSinceStartup; } }

		public bool isPlaying
		{
			get
			{
				if (!_playing || _paused || m_Clip == null) return false;
				return m_Loop || Now - _startedAt < m_Clip.length;
			}
		}

		public void Play() { PlayDelayed(0f); }

		public void PlayDelayed(float delay)
		{
			_playing = true;
			_paused = false;
			_startedAt = Now + delay;
		}

		public void Stop() { _playing = _paused = false; }

		public void Pause()
		{
			if (!_playing || _paused) return;
			_paused = true;
			_pausedAt = Now;
		}

		public void UnPause()
		{
			if (!_paused) return;
			_paused = false;
			_startedAt += Now - _pausedAt;
		}

		/// <summary>A one-shot sound plays over the source's own clip and does not change its state.</summary>
		public void PlayOneShot(AudioClip clip) { }
	}

	public static class AudioListener
	{
		private static float _volume = 1f;

		public static float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
	}
}
