/*
 * Checks the static volume state of ExtendedAudioSource, pausing and resuming sources, a
 * MusicSource fade and the finish of a FadeMusicSource. Mute, master volume and mixer settings are
 * static, so the constructor puts them back before each test. The Engine collection keeps these
 * tests from running in parallel with the others in that collection.
 */
using Echoes.AudioTools;
using Echoes.Triggers;
using UnityEngine;
using Xunit;
using MixerType = Echoes.AudioTools.ExtendedAudioSource.MixerType;

namespace Echoes.Tests
{
	/// <summary>The audio options, the pause menu's pause and a music fade (the layered music plays in the example's battle: BattleJobTests, AbilityJobTests).</summary>
	[Collection("Engine")]
	public class AudioTests
	{
		public AudioTests()
		{
			Host.Reset();
			GameTest.ForgetEarlierRuns();
			ExtendedAudioSource.mute = false;
			ExtendedAudioSource.masterVolume = 1f;
			// The loop covers every mixer from CombatSFX to UISFX in enum order, so it relies on
			// those two being the ends of the range.
			for (MixerType type = MixerType.CombatSFX; type <= MixerType.UISFX; type++)
			{
				ExtendedAudioSource.SetMixerAudible(type, true);
				ExtendedAudioSource.SetMixerVolume(type, 1f);
			}
			ExtendedAudioSource.ResumeAll();
		}

		static AudioSource Source(GameObject go)
		{
			// 441000 samples at 44100 Hz make a 10 s clip; looping keeps it playing through every
			// run here.
			return Host.Add<AudioSource>(go, a => { a.playOnAwake = false; a.loop = true; a.clip = AudioClip.Create("clip", 441000, 1, 44100, false); });
		}

		static AudioSource2D Source2D(MixerType type)
		{
			GameObject go = new GameObject(type.ToString());
			Source(go);
			return Host.Add<AudioSource2D>(go, s => Host.SetField(s, "m_Mixer", type));
		}

		[Fact]
		public void MutingAMixerSilencesItsSourcesOnly()
		{
			AudioSource2D ui = Source2D(MixerType.UISFX), story = Source2D(MixerType.StorySFX);
			ui.Play();
			story.Play();
			// Muting UISFX gives 0 there while StorySFX stays at 1; master 0.5 then gives 0.5, and
			// mute gives 0. Each volume is read with no step in between, so every setter must take
			// effect at once.
			ExtendedAudioSource.SetMixerAudible(MixerType.UISFX, false);
			Assert.Equal(0f, ui.GetComponent<AudioSource>().volume);
			Assert.Equal(1f, story.GetComponent<AudioSource>().volume);
			ExtendedAudioSource.masterVolume = 0.5f;
			Assert.Equal(0.5f, story.GetComponent<AudioSource>().volume);
			ExtendedAudioSource.mute = true;
			Assert.Equal(0f, story.GetComponent<AudioSource>().volume);
		}

		[Fact]
		public void MusicFadedInDuringAFadeOutKeepsPlayingAtFullVolume()
		{
			GameObject go = new GameObject("Music");
			AudioSource track = Source(go);
			MusicData data = Host.Add<MusicData>(go, d => Host.SetField(d, "m_Intro", track));
			MusicSource music = Host.Add<MusicSource>(go, m => Host.SetField(m, "m_Sources", new[] { data }));
			music.Play();
			music.FadeOutOverTime(2f);
			Host.Run(0.5f);
			// The fade in starts halfway through a 2 s fade out; 2.5 s later the old fade's end
			// has passed, yet the music must still play at 1.
			music.FadeInOverTime(0.5f);
			Host.Run(2.5f);
			Assert.True(music.isPlaying);
			Assert.Equal(1f, music.volume);
		}

		[Fact]
		public void PauseMenuPausesAndResumesPlayingSources()
		{
			AudioSource2D playing = Source2D(MixerType.StorySFX), idle = Source2D(MixerType.UISFX);
			playing.Play();
			// One step lets the source start, so the time read after PauseAll must stay put for
			// the whole second.
			Host.Step();
			ExtendedAudioSource.PauseAll();
			float time = playing.GetComponent<AudioSource>().time;
			Host.Run(1f);
			Assert.False(playing.isPlaying);
			Assert.Equal(time, playing.GetComponent<AudioSource>().time);
			ExtendedAudioSource.ResumeAll();
			Assert.True(playing.isPlaying);
			// ResumeAll restarts only what PauseAll stopped; a source that never played stays
			// silent.
			Assert.False(idle.isPlaying);
		}

		[Fact]
		public void AMusicFadeThatHoldsNothingFinishesOnceAtItsStart()
		{
			FadeMusicSource fade = Host.Add<FadeMusicSource>(new GameObject("Fade"), f =>
			{
				Host.SetField(f, "m_Source", new GameObject("Music").AddComponent<MusicSource>());
				Host.SetField(f, "m_HoldForDuration", false);
			});
			int finished = 0;
			fade.OnFinish += () => finished++;
			fade.Activate();
			// A step waiting on the trigger's next run is not released by this run's fade.
			fade.OnFinish += () => finished++;
			Host.Run(1.5f);
			Assert.Equal(1, finished);
		}
	}
}
