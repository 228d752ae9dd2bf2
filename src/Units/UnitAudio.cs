/*
 * Plays a unit's combat sounds. Running and walking footsteps loop on two AudioSources added on
 * first use. One-shot attack, special, death, idle and react clips go through two MixerInterface
 * components, one for effects and one for vocals. Attack, special and idle clips are queued as
 * coroutines that count down in scaled animation time, and StopAllAudio or ToggleBlockAudio
 * cancels them. Update scales footstep volume by camera distance and runs a fade-out started when
 * the unit reaches its last move tile. A speed other than 1 silences footsteps, vocals and death
 * sounds, but queued attack and special effects still play.
 */
using UnityEngine;
using Echoes.AudioTools;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Echoes.Units
{
	public class UnitAudio : ExtendedAudioSource
	{
		/// <summary>
		/// Looked up on first access, which also subscribes FadeOutMovement to the movement's
		/// OnLastMoveTile, so the fade is hooked up only once something reads this property.
		/// </summary>
		UnitManager unit
		{
			get
			{
				if (m_Unit == null)
				{
					m_Unit = GetComponent<UnitManager>();
					m_Unit.movement.OnLastMoveTile += FadeOutMovement;
				}
				return m_Unit;
			}
		}

		/// <summary>
		/// Added as a component on first use and routed to the combat SFX group at m_SFXVolume;
		/// later calls reuse the same instance.
		/// </summary>
		MixerInterface combatSFX
		{
			get
			{
				if (m_CombatSFX == null)
				{
					m_CombatSFX = gameObject.AddComponent<MixerInterface>();
					m_CombatSFX.SetGroup(MixerType.CombatSFX, m_SFXVolume);
				}
				return m_CombatSFX;
			}
		}

		MixerInterface combatVocals
		{
			get
			{
				if (m_CombatVocals == null)
				{
					m_CombatVocals = gameObject.AddComponent<MixerInterface>();
					m_CombatVocals.SetGroup(MixerType.CombatVocals, m_VocalVolume);
				}
				return m_CombatVocals;
			}
		}

		/// <summary>
		/// Separate looping source, so footsteps can sound alongside the one-shots on combatSFX;
		/// walkPlayer is built the same way.
		/// </summary>
		AudioSource runPlayer
		{
			get
			{
				if (m_RunPlayer == null)
				{
					m_RunPlayer = gameObject.AddComponent<AudioSource>();
					m_RunPlayer.loop = true;
					m_RunPlayer.outputAudioMixerGroup = SceneSettings.GetMixer(MixerType.CombatSFX);
				}
				return m_RunPlayer;
			}
		}

		AudioSource walkPlayer
		{
			get
			{
				if (m_WalkPlayer == null)
				{
					m_WalkPlayer = gameObject.AddComponent<AudioSource>();
					m_WalkPlayer.loop = true;
					m_WalkPlayer.outputAudioMixerGroup = SceneSettings.GetMixer(MixerType.CombatSFX);
				}
				return m_WalkPlayer;
			}
		}

		/// <summary>
		/// Length of the footstep fade in seconds; Update divides the remaining m_FadeTime by it to
		/// get the volume fraction.
		/// </summary>
		private const float _FadeTime = 1.25f;

		/// <summary>
		/// Distance band, measured after dividing by CameraUtility.sizeRatio, over which footstep
		/// volume falls from full to zero.
		/// </summary>
		float m_MinDistance = 3;
		float m_MaxDistance = 10;
		float m_FadeTime;

		bool m_SpeedBasedMute;
		/// <summary>
		/// Makes PauseAllAudio and ResumeAllAudio run only on a real state change, and freezes
		/// DelayedPlay countdowns while set.
		/// </summary>
		bool m_Paused;
		/// <summary>
		/// Record which footstep source Pause stopped, so Resume unpauses only those.
		/// </summary>
		bool m_RunPaused;
		bool m_WalkPaused;
		/// <summary>
		/// While set, react and death sounds are skipped and every DelayedPlay still waiting is
		/// abandoned.
		/// </summary>
		bool m_PreventQueueingAudio;

		/// <summary>
		/// Delays are in animation frames; DelayedPlay converts them at 24 frames per second of
		/// unit time.
		/// </summary>
		[SerializeField]
		int m_BackAttackSoundDelay;
		[SerializeField]
		int m_FrontAttackSoundDelay;
		[SerializeField]
		int m_BackSpecialSoundDelay;
		[SerializeField]
		int m_FrontSpecialSoundDelay;
		[SerializeField]
		int m_BackAttackVocalDelay;
		[SerializeField]
		int m_FrontAttackVocalDelay;
		[SerializeField]
		int m_BackSpecialVocalDelay;
		[SerializeField]
		int m_FrontSpecialVocalDelay;
		[SerializeField]
		int m_BackIdleSoundDelay;
		[SerializeField]
		int m_FrontIdleSoundDelay;

		[SerializeField, Range(0f, 1f)]
		float m_SFXVolume = 1;
		[SerializeField, Range(0f, 1f)]
		float m_VocalVolume = 1;

		[SerializeField]
		ClipWithVolume m_AttackBackClip;
		[SerializeField]
		ClipWithVolume m_AttackFrontClip;
		[SerializeField]
		ClipWithVolume m_DeathBackClip;
		[SerializeField]
		ClipWithVolume m_DeathFrontClip;
		[SerializeField]
		ClipWithVolume m_IdleClip;

		[SerializeField]
		ClipWithVolume m_FastAttackClipBack;
		[SerializeField]
		ClipWithVolume m_FastAttackClipFront;

		/// <summary>
		/// Pools from which GetRandom picks one clip each time the sound is triggered.
		/// </summary>
		[SerializeField]
		ClipWithVolume[] m_RunningClips = new ClipWithVolume[0];
		[SerializeField]
		ClipWithVolume[] m_WalkingClips = new ClipWithVolume[0];
		[SerializeField]
		ClipWithVolume[] m_SpecialBackClips = new ClipWithVolume[0];
		[SerializeField]
		ClipWithVolume[] m_SpecialFrontClips = new ClipWithVolume[0];
		[SerializeField]
		ClipWithVolume[] m_FastSpecialBackClips = new ClipWithVolume[0];
		[SerializeField]
		ClipWithVolume[] m_FastSpecialFrontClips = new ClipWithVolume[0];
		[SerializeField]
		ClipWithVolume[] m_VocalsNormalAttack = new ClipWithVolume[0];
		[SerializeField]
		ClipWithVolume[] m_VocalsSpecialAttack = new ClipWithVolume[0];
		[SerializeField]
		ClipWithVolume[] m_VocalsDeath = new ClipWithVolume[0];
		[SerializeField]
		ClipWithVolume[] m_VocalsReact = new ClipWithVolume[0];

		MixerInterface m_CombatSFX;
		MixerInterface m_CombatVocals;
		AudioSource m_RunPlayer;
		AudioSource m_WalkPlayer;

		UnitManager m_Unit;

		List<Action> m_SuspendedActions = new List<Action>();

		/// <summary>
		/// Covers only the two mixers; footsteps on runPlayer and walkPlayer are not counted.
		/// </summary>
		public bool isPlaying
		{
			get
			{
				return combatSFX.isPlaying || combatVocals.isPlaying;
			}
		}

		[SerializeField]
		UnitSpecificSoundEffect[] m_ReactClips;

		public void ToggleBlockAudio(bool newValue)
		{
			m_PreventQueueingAudio = newValue;
		}

        /// <summary>
        /// Compares exactly against 1, so any other speed turns the mute on and stops everything,
        /// including pending delayed clips; returning to 1 clears the flag but restarts nothing.
        /// </summary>
        public void SetMute(float speed)
        {
            m_SpeedBasedMute = (speed != 1);

            if (m_SpeedBasedMute)
                StopAllAudio();
        }

		/// <summary>
		/// Returns early while already running, so repeated calls don't restart the loop; switching
		/// from walking stops the walk loop and clears its clip, so ResumeAllAudio won't replay it.
		/// </summary>
		public void StartRunAudio()
		{
			if (runPlayer.isPlaying || m_RunningClips == null || m_RunningClips.Length == 0)
				return;

			if (walkPlayer.isPlaying)
			{
				walkPlayer.Stop();
				walkPlayer.clip = null;
			}

			combatSFX.Play(m_RunningClips.GetRandom(), runPlayer);
		}

		public void StartWalkAudio()
		{
			if (walkPlayer.isPlaying || m_WalkingClips == null || m_WalkingClips.Length == 0)
				return;

			if (runPlayer.isPlaying)
			{
				runPlayer.Stop();
				runPlayer.clip = null;
			}

			combatSFX.Play(m_WalkingClips.GetRandom(), walkPlayer);
		}

		public void EndMovementAudio()
		{
			runPlayer.Stop();
			walkPlayer.Stop();

			runPlayer.clip = null;
			walkPlayer.clip = null;
		}

		/// <summary>
		/// Plays only the first entry matching the attacker's class, using the back clip when the
		/// unit faces up; if no entry matches, nothing plays.
		/// </summary>
		public void PlayReactAudio(UnitStats.Class attacker)
		{
			if (m_PreventQueueingAudio)
				return;
			
			for (int a = 0; a < m_ReactClips.Length; a++)
				if (m_ReactClips[a].characterClass == attacker)
				{
					combatSFX.Play(unit.movement.facingUp ? m_ReactClips[a].backClip : m_ReactClips[a].frontClip);
					break;
				}
		}

		/// <summary>
		/// Under fast-forward the frame delay is halved by integer division (7 becomes 3) and the
		/// fast clip variants are used. Passing true for muteOverride lets the effect play even
		/// while speed-muted.
		/// </summary>
		public void QueueAttackAudio(bool facingUp)
		{
			int delay = facingUp ? m_BackAttackSoundDelay : m_FrontAttackSoundDelay;

			if (FastForward.fastForward)
				delay /= 2;
			
			var clip = FastForward.fastForward ? (facingUp ? m_FastAttackClipBack : m_FastAttackClipFront) : (facingUp ? m_AttackBackClip : m_AttackFrontClip);

			StartCoroutine(DelayedPlay(clip, combatSFX, delay, true));

			QueueAttackVocals(facingUp);
		}

		public void QueueAttackVocals(bool facingUp)
		{
			// The mute is checked here when queuing and again in DelayedPlay before playing,
			// because muteOverride is false.
			if (!m_SpeedBasedMute)
				StartCoroutine(DelayedPlay(m_VocalsNormalAttack.GetRandom(), combatVocals, facingUp ? m_BackAttackVocalDelay : m_FrontAttackVocalDelay, false));
		}

		public void QueueSpecialAttackAudio(bool facingUp)
		{
			int delay = facingUp ? m_BackSpecialSoundDelay : m_FrontSpecialSoundDelay;

			if (FastForward.fastForward)
				delay /= 2;
			
			var clip = FastForward.fastForward ? (facingUp ? m_FastSpecialBackClips.GetRandom() : m_FastSpecialFrontClips.GetRandom()) : (facingUp ? m_SpecialBackClips.GetRandom() : m_SpecialFrontClips.GetRandom());

			StartCoroutine(DelayedPlay(clip, combatSFX, delay, true));

			if (!m_SpeedBasedMute)
				StartCoroutine(DelayedPlay(m_VocalsSpecialAttack.GetRandom(), combatVocals, facingUp ? m_BackSpecialVocalDelay : m_FrontSpecialVocalDelay, false));
		}

		public void StartIdleAudio()
		{
			StartCoroutine(DelayedPlay(m_IdleClip, combatSFX, unit.movement.facingUp ? m_BackIdleSoundDelay : m_FrontIdleSoundDelay));
		}

		public void PlayDeathAudio()
		{
			if (!m_SpeedBasedMute && !m_PreventQueueingAudio)
			{
				combatSFX.Play(unit.movement.facingUp ? m_DeathBackClip : m_DeathFrontClip);
                combatVocals.Play(m_VocalsDeath.GetRandom());
			}
		}

		public void PlayReactVocals()
		{
			if (!m_SpeedBasedMute && m_VocalsReact.Length > 0 && !m_PreventQueueingAudio)
				combatVocals.Play(m_VocalsReact.GetRandom());
		}

		/// <summary>
		/// Clears the clip of any footstep source that isn't playing, because ResumeAllAudio
		/// replays every source that still holds a clip.
		/// </summary>
		public void PauseAllAudio()
		{
			if (m_Paused)
				return;

			combatVocals.Pause();
			combatSFX.Pause();

			m_Paused = true;

			if (runPlayer.isPlaying)
				runPlayer.Pause();
			else
				runPlayer.clip = null;

			if (walkPlayer.isPlaying)
				walkPlayer.Pause();

			else
				walkPlayer.clip = null;
		}

		public void ResumeAllAudio()
		{
			if (!m_Paused)
				return;

			m_Paused = false;

			combatSFX.Resume();
			combatVocals.Resume();

			if (runPlayer.clip != null)
				runPlayer.Play();
			if (walkPlayer.clip != null)
				walkPlayer.Play();
		}

		/// <summary>
		/// StopAllCoroutines also drops every DelayedPlay still counting down, so queued attack and
		/// idle clips never fire.
		/// </summary>
		public void StopAllAudio()
		{
            combatSFX.Stop();
			combatVocals.Stop();

			StopAllCoroutines();

			if (runPlayer.isPlaying)
				runPlayer.Stop();

			if (walkPlayer.isPlaying)
				walkPlayer.Stop();

			runPlayer.clip = null;
			walkPlayer.clip = null;
		}

		void Update()
		{
			// Zeroes footstep volume every frame while speed-muted and returns before suspended
			// actions run.
			if (m_SpeedBasedMute)
			{
				walkPlayer.volume = 0;
				runPlayer.volume = 0;
				return;
			}

			// The index stays at 0, so each action runs and is then removed from the front;
			// actions added during the loop also run this frame.
			for (var a = 0; a < m_SuspendedActions.Count;)
			{
				m_SuspendedActions[a]();
				m_SuspendedActions.RemoveAt(a);
			}
				

			if (!runPlayer.isPlaying && !walkPlayer.isPlaying)
				return;

			// mute, IsAudible and masterVolume come from the ExtendedAudioSource base.
			if (mute || IsAudible(MixerType.CombatSFX) == false)
            {
                walkPlayer.volume = 0;
                runPlayer.volume = 0;
                return;
            }

            // Example: if distance divided by sizeRatio is 6.5, then (6.5 − 3) / (10 − 3) = 0.5,
            // giving 0.5 × masterVolume; 3 or less gives full volume and 10 or more gives zero.
            float newVol = Mathf.Clamp01(1.0f - (Vector2.Distance(transform.position, Camera.main.transform.position) / Echoes.CameraTools.CameraUtility.sizeRatio - m_MinDistance) / (m_MaxDistance - m_MinDistance)) * masterVolume;

			// Example: 0.5 s after a fade starts, 0.75 of 1.25 s remains, so volume is 0.6 ×
			// newVol. Once the time goes negative, the source stops and its volume is restored so
			// the next loop starts at full.
			if (m_FadeTime > 0)
			{
				m_FadeTime -= Time.deltaTime;
				if (runPlayer.isPlaying)
				{
					runPlayer.volume = newVol * m_FadeTime / _FadeTime;
					if (m_FadeTime < 0)
					{
						runPlayer.Stop();
						runPlayer.volume = newVol;
					}
				}
				if (walkPlayer.isPlaying)
				{
					walkPlayer.volume = newVol * m_FadeTime / _FadeTime;
					if (m_FadeTime < 0)
					{
						walkPlayer.Stop();
						walkPlayer.volume = newVol;
					}
				}
			}
			else
			{
				runPlayer.volume = newVol;
				walkPlayer.volume = newVol;
			}
		}

		/// <summary>
		/// Affects only the footstep sources and keeps its own flags, separate from PauseAllAudio
		/// and m_Paused.
		/// </summary>
		public override void Pause()
		{
			if (runPlayer.isPlaying)
			{
				runPlayer.Pause();
				m_RunPaused = true;
			}
			if (walkPlayer.isPlaying)
			{
				walkPlayer.Pause();
				m_WalkPaused = true;
			}
		}

		public override void Resume()
		{
			if (m_RunPaused)
			{
				runPlayer.UnPause();
				m_RunPaused = false;
			}

			if (m_WalkPaused)
			{
				walkPlayer.UnPause();
				m_WalkPaused = false;
			}
		}

		void FadeOutMovement()
		{
			m_FadeTime = _FadeTime;
		}

		/// <summary>
		/// Converts frames to seconds at 24 per second, then advances time by deltaTime ×
		/// currentSpeed only while the animator is enabled and not paused; 12 frames at speed 2
		/// take about 0.25 s. A null clip or blocked audio ends the wait without playing.
		/// </summary>
		IEnumerator DelayedPlay(ClipWithVolume clip, MixerInterface mixer, int delay, bool muteOverride = false)
		{
			if (clip == null || clip.clip == null || m_PreventQueueingAudio)
				yield break;

			if (delay > 0)
			{
				float delayTime = (float)delay / 24;

				var time = 0f;

				while(time <= delayTime)
				{
					if (m_PreventQueueingAudio)
						yield break;

					if (unit.animator.enabled && !m_Paused)
						time += (Time.deltaTime * unit.currentSpeed);

					yield return null;
				}
			}

			// Sounds queued before a speed change still check the mute here, unless muteOverride
			// is set.
			if (!m_SpeedBasedMute || muteOverride)
				mixer.Play(clip);
		}

		#region

		/// <summary>
		/// React clip pair for one attacker class, chosen by PlayReactAudio according to facing.
		/// </summary>
		[Serializable]
		public class UnitSpecificSoundEffect
		{
			public ClipWithVolume backClip { get { return m_BackClip; } }
			public ClipWithVolume frontClip { get { return m_FrontClip; } }

			public UnitStats.Class characterClass;
			[SerializeField]
			ClipWithVolume m_BackClip;
			[SerializeField]
			ClipWithVolume m_FrontClip;
		}

		[Serializable]
		public class ClipWithVolume
		{
			public float volume { get { return m_Volume; } }
			public AudioClip clip { get { return m_Clip; } }

			[SerializeField]
			AudioClip m_Clip;
			[SerializeField, Range(0, 1)]
			float m_Volume = 1;
		}

		#endregion
	}
}
