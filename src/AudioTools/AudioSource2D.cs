using System;
using UnityEngine;

namespace Echoes.AudioTools
{
	/// <summary>
	/// Non-positional player for buttons, UI and effects: plays its AudioSource through the mixer
	/// group of m_Mixer at m_Volume scaled by the shared audio settings.
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class AudioSource2D : ExtendedAudioSource
	{
		/// <summary>
		/// Raised each time Play starts the source, Restart included.
		/// </summary>
		public event Action OnPlay;

		[SerializeField, Range(0f, 1f)]
		float m_Volume = 1f;

		AudioSource m_Source;

		AudioSource source
		{
			get
			{
				return m_Source ?? (m_Source = GetComponent<AudioSource>());
			}
		}

		public float volume
		{
			get
			{
				return m_Volume;
			}
			set
			{
				m_Volume = value;
				SetVolume();
			}
		}

		/// <summary>
		/// False while paused, as for an AudioSource.
		/// </summary>
		public bool isPlaying
		{
			get
			{
				return source.isPlaying;
			}
		}

		void Awake()
		{
			SetVolume();
			OnChangeSetting += SetVolume;
		}

		void OnDestroy()
		{
			OnChangeSetting -= SetVolume;
		}

		void SetVolume()
		{
			source.volume = SettingsVolume(m_Volume);
		}

		public void Play()
		{
			source.outputAudioMixerGroup = SceneSettings.GetMixer(m_Mixer);
			SetVolume();
			source.Play();
			m_SourcePaused = false;

			if (OnPlay != null)
			{
				OnPlay();
			}
		}

		public void Stop()
		{
			source.Stop();
			m_SourcePaused = false;
		}

		/// <summary>
		/// Plays again from the start, e.g. a click sound clicked again before it ends.
		/// </summary>
		public void Restart()
		{
			source.Stop();
			Play();
		}

		public override void Pause()
		{
			PauseSource(source);
		}

		public override void Resume()
		{
			ResumeSource(source);
		}
	}
}
