using System;
using UnityEngine;

namespace Echoes.AudioTools
{
	/// <summary>
	/// Base of the game's audio components. Holds the shared settings the audio options write
	/// (mute, master volume, per-mixer audibility and volume) and pauses or resumes every source
	/// for the pause menu. Each source plays through the mixer group of its m_Mixer.
	/// </summary>
	public abstract class ExtendedAudioSource : MonoBehaviour
	{
		public enum MixerType
		{
			CombatSFX,
			CombatVocals,
			Music,
			Soundscape,
			StorySFX,
			UISFX
		}

		/// <summary>
		/// Raised whenever a shared setting changes, so sources can reapply their volume.
		/// </summary>
		protected static event Action OnChangeSetting;

		/// <summary>
		/// Raised once by ResumeAll; every handler is removed after it runs.
		/// </summary>
		protected static event Action OnResume;

		protected static bool _MuteInternal = false;
		static float _MasterVolume = 1f;
		// Indexed by MixerType; every mixer starts audible at full volume.
		static readonly bool[] _Audible = { true, true, true, true, true, true };
		static readonly float[] _MixerVolumes = { 1f, 1f, 1f, 1f, 1f, 1f };

		/// <summary>
		/// True between PauseAll and ResumeAll.
		/// </summary>
		protected static bool pausedInternal { get; private set; }

		public static bool mute
		{
			get
			{
				return _MuteInternal;
			}
			set
			{
				_MuteInternal = value;
				ChangeSetting();
			}
		}

		public static float masterVolume
		{
			get
			{
				return _MasterVolume;
			}
			set
			{
				_MasterVolume = value;
				ChangeSetting();
			}
		}

		[SerializeField]
		protected MixerType m_Mixer;

		public static void SetMixerAudible(MixerType type, bool audible)
		{
			_Audible[(int)type] = audible;
			ChangeSetting();
		}

		public static bool IsAudible(MixerType type)
		{
			return _Audible[(int)type];
		}

		public static void SetMixerVolume(MixerType type, float volume)
		{
			_MixerVolumes[(int)type] = volume;
			ChangeSetting();
		}

		public static float MixerVolume(MixerType type)
		{
			return _MixerVolumes[(int)type];
		}

		/// <summary>
		/// Pauses every active source; music asked to play while paused waits for ResumeAll.
		/// </summary>
		public static void PauseAll()
		{
			pausedInternal = true;
			foreach (ExtendedAudioSource source in FindObjectsOfType<ExtendedAudioSource>())
			{
				source.Pause();
			}
		}

		public static void ResumeAll()
		{
			pausedInternal = false;
			foreach (ExtendedAudioSource source in FindObjectsOfType<ExtendedAudioSource>())
			{
				source.Resume();
			}
			// Cleared before running, so a handler that subscribes again waits for the next resume.
			Action onResume = OnResume;
			OnResume = null;
			if (onResume != null)
			{
				onResume();
			}
		}

		static void ChangeSetting()
		{
			if (OnChangeSetting != null)
			{
				OnChangeSetting();
			}
		}

		/// <summary>
		/// The level to play at: volume scaled by master and mixer volume, or 0 when muted or the
		/// mixer is switched off, e.g. 0.5 * 0.8 * 1 = 0.4.
		/// </summary>
		protected float SettingsVolume(float volume)
		{
			return _MuteInternal || !IsAudible(m_Mixer) ? 0f : volume * masterVolume * MixerVolume(m_Mixer);
		}

		public abstract void Pause();

		public abstract void Resume();

		/// <summary>
		/// Whether PauseSource paused the source, so ResumeSource never starts one that had stopped.
		/// </summary>
		protected bool m_SourcePaused = false;

		/// <summary>
		/// Pauses the source only while it plays.
		/// </summary>
		protected void PauseSource(AudioSource source)
		{
			if (source.isPlaying)
			{
				source.Pause();
				m_SourcePaused = true;
			}
		}

		protected void ResumeSource(AudioSource source)
		{
			if (m_SourcePaused)
			{
				source.UnPause();
				m_SourcePaused = false;
			}
		}
	}
}
