using UnityEngine;
using Echoes.Units;

namespace Echoes.AudioTools
{
	/// <summary>
	/// Plays unit clips through one mixer group at the clip volume times the group volume, scaled
	/// by the shared audio settings. Its own source plays one clip at a time: a new clip cuts off
	/// the one before.
	/// </summary>
	public class MixerInterface : ExtendedAudioSource
	{
		AudioSource m_Source;
		float m_GroupVolume = 1f;

		AudioSource source
		{
			get
			{
				if (m_Source == null)
				{
					m_Source = gameObject.AddComponent<AudioSource>();
					m_Source.playOnAwake = false;
					m_Source.outputAudioMixerGroup = SceneSettings.GetMixer(m_Mixer);
				}
				return m_Source;
			}
		}

		/// <summary>
		/// Whether the own source plays; a source passed to Play is not counted.
		/// </summary>
		public bool isPlaying
		{
			get
			{
				return source.isPlaying;
			}
		}

		public void SetGroup(MixerType type, float volume)
		{
			m_Mixer = type;
			m_GroupVolume = volume;
			source.outputAudioMixerGroup = SceneSettings.GetMixer(type);
		}

		public void Play(UnitAudio.ClipWithVolume clip)
		{
			Play(clip, source);
		}

		/// <summary>
		/// Plays the clip on the given source, e.g. a unit's looping run source, which its owner
		/// then stops, pauses and fades itself.
		/// </summary>
		public void Play(UnitAudio.ClipWithVolume clip, AudioSource player)
		{
			// An empty clip list gives a null pick, which plays nothing.
			if (clip == null || clip.clip == null)
			{
				return;
			}
			player.clip = clip.clip;
			player.volume = SettingsVolume(clip.volume * m_GroupVolume);
			player.Play();
			m_SourcePaused = false;
		}

		public void Stop()
		{
			source.Stop();
			m_SourcePaused = false;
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
