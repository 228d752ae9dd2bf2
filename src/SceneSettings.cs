/*
 * Holds one scene's audio mixer groups, base sprite colour and scene and combat indices, and
 * exposes them through static accessors. The instance is found with FindObjectOfType on first use
 * and cached; each accessor returns white, -1 or null when no SceneSettings is loaded.
 */
using UnityEngine;
using UnityEngine.Audio;
using Echoes.AudioTools;

namespace Echoes
{
	public class SceneSettings : MonoBehaviour {
		[SerializeField]
		private AudioMixerGroup m_UnitSFXMixer;
		[SerializeField]
		private AudioMixerGroup m_UnitVocalsMixer;
		[SerializeField]
		private AudioMixerGroup m_MusicMixer;
		[SerializeField]
		private AudioMixerGroup m_SoundscapeMixer;
		[SerializeField]
		private AudioMixerGroup m_StorySFXMixer;
		[SerializeField]
		private AudioMixerGroup m_StoryUIMixer;

		[SerializeField]
		private Color m_UnitBaseColor = Color.white;

		/// <summary>
		/// Hidden in the inspector and -1 until set; the static getters also return -1 with no
		/// instance.
		/// </summary>
		[SerializeField, HideInInspector]
		private int m_SceneIndex = -1;
		[SerializeField, HideInInspector]
		private int m_CombatIndex = -1;

		private static SceneSettings _Instance = null;

		public static SceneSettings instance
		{
			get
			{
				return _Instance ?? (_Instance = FindObjectOfType<SceneSettings>());
			}
		}

		public static Color spriteColor
		{
			get
			{
				return instance ? instance.m_UnitBaseColor : Color.white;
			}
		}

		public static int sceneIndex
		{
			get
			{
				return instance ? instance.m_SceneIndex : -1;
			}
		}

		public static int combatIndex
		{
			get
			{
				return instance ? instance.m_CombatIndex : -1;
			}
		}

		public static AudioMixerGroup GetMixer(ExtendedAudioSource.MixerType type)
		{
			if(!instance) return null;
			
			switch(type)
			{
			case ExtendedAudioSource.MixerType.CombatSFX:
				return instance.m_UnitSFXMixer;
			case ExtendedAudioSource.MixerType.CombatVocals:
				return instance.m_UnitVocalsMixer;
			case ExtendedAudioSource.MixerType.Music:
				return instance.m_MusicMixer;
			case ExtendedAudioSource.MixerType.Soundscape:
				return instance.m_SoundscapeMixer;
			case ExtendedAudioSource.MixerType.StorySFX:
				return instance.m_StorySFXMixer;
			// UISFX maps to the story UI group; unlisted types return null.
			case ExtendedAudioSource.MixerType.UISFX:
				return instance.m_StoryUIMixer;
			default:
				return null;
			}
		}

		/// <summary>
		/// Clears the cache so the next scene's object is found, and restores Time.timeScale to 1
		/// whenever these settings are destroyed.
		/// </summary>
		private void OnDestroy()
		{
			_Instance = null;
			Time.timeScale = 1;
		}
	}
}
