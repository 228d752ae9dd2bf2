// Part of a stand-in for the Unity engine, not Unity itself: audio sources, clips, the listener
// and the mixer's groups and snapshots. No sound is made; a playing source's time runs on with the
// frames (in unscaled time, as audio does) until a clip that does not loop reaches its length.
using UnityEngine.Audio;

namespace UnityEngine
{
	/// <summary>A sound of a given length (no samples are kept).</summary>
	public class AudioClip : Object
	{
		public float length { get; private set; }

		/// <summary>Unity's form: the clip lasts lengthSamples / frequency seconds.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}

		public bool LoadAudioData()
		{
			return true;
		}
	}

	/// <summary>The ears of the scene: a volume and a pause for all sources.</summary>
	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}

	/// <summary>Plays its clip (silently): Play on enable when playOnAwake, time runs on each frame.</summary>
	public class AudioSource : MonoBehaviour
	{
		public AudioClip clip;
		public bool loop;
		public AudioMixerGroup outputAudioMixerGroup;
		public bool playOnAwake = true;
		public float volume = 1f;

		bool m_Playing;
		bool m_Paused;
		float m_Time;

		/// <summary>False while paused or stopped.</summary>
		public bool isPlaying
		{
			get { return m_Playing && !m_Paused; }
		}

		/// <summary>The playback position in seconds, within the clip.</summary>
		public float time
		{
			get { return m_Time; }
			set { m_Time = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f; }
		}

		/// <summary>Plays the clip from the current time; a source already playing starts over. A
		/// disabled source does not play.</summary>
		public void Play()
		{
			if (clip == null || !isActiveAndEnabled)
				return;
			if (m_Playing)
				m_Time = 0f;
			m_Playing = true;
			m_Paused = false;
		}

		public void Stop()
		{
			m_Playing = m_Paused = false;
			m_Time = 0f;
		}

		public void Pause()
		{
			m_Paused = m_Playing;
		}

		public void UnPause()
		{
			m_Paused = false;
		}

		void Update()
		{
			if (!isPlaying || AudioListener.pause)
				return;
			m_Time += Time.unscaledDeltaTime;
			if (m_Time < clip.length)
				return;
			if (loop && clip.length > 0f)
				m_Time %= clip.length;
			else
				Stop();
		}

		void OnEnable()
		{
			if (playOnAwake)
				Play();
		}

		void OnDisable()
		{
			Stop();
		}
	}
}

namespace UnityEngine.Audio
{
	/// <summary>A mixer channel, known by its name.</summary>
	public class AudioMixerGroup : Object
	{
	}

	/// <summary>A mixer state; the last one transitioned to is kept as current.</summary>
	public class AudioMixerSnapshot : Object
	{
		/// <summary>Host side: the snapshot last transitioned to.</summary>
		public static AudioMixerSnapshot current { get; internal set; }

		public void TransitionTo(float timeToReach)
		{
			current = this;
		}
	}
}
