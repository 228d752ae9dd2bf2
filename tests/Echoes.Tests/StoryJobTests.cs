using System.Linq;
using Echoes.AudioTools;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>
	/// Jobs 16, 18 and 25 in the Wilds: the standing stone's flashback conversation, the level's
	/// checkpoint steps with the cairn decision at its end, the story camera and the fades; and of
	/// job 17 the highlight sound and the help overlay.
	/// </summary>
	public class StoryJobTests : GameTest
	{
		const string Start = Boot + "; " + NewGame,
			ShortTalk = "key E; wait 1.5; key E; wait 1.5; key Alpha2; wait 1.5; key E; wait 1.5; key E; wait 3";

		static void Shows(params string[] lines)
		{
			string screen = Screen;
			foreach(string line in lines)
				Assert.Contains(line, screen);
		}

		[Fact]
		public void StoneConversationShowsSpeakersMoodsAndChoicesAndALockedQuestionOpens()
		{
			Play(Start + "; key D 0.8");
			Assert.True(StoryManager.instance.interactAudio.isPlaying);
			Play("key E; wait 3");
			Shows("Line: \"The stone has stood here since before the first raid. It remembers.\"", "Speaker: \"~ Elder\"", "Portrait: image:ElderCalm");
			AudioSource2D memory = Object.FindObjectsOfType<AudioSource2D>().Single(s => s.name == "MemorySoundscape");
			Assert.True(memory.isPlaying);
			Assert.Equal(1f, memory.volume);
			Play("key E; wait 1.5");
			Shows("Line: \"Then let it show me.\"", "Speaker: \"~ Tahira\"", "Portrait: image:TahiraResolute");
			Play("key E; wait 1.5");
			Shows("Speaker: \"~ Tahira\"", "DialogueOption1: \"1 - Ask about the raiders\"", "DialogueOption2: \"2 - Ask about the path\"", "Portrait: image:TahiraResolute");
			Play("key Alpha1; wait 1.5; key E; wait 1.5");
			Shows("Line: \"Men of the camp to the east. They will come again.\"", "Portrait: image:ElderGrave");
			Play("key E; wait 1.5");
			Shows("DialogueOption1: \"1 - Ask about the cairn\"", "DialogueOption2: \"2 - Ask about the path\"");
			Assert.DoesNotContain("Ask about the raiders", Screen);
			Play("key Alpha1; wait 1.5; key E; wait 1.5");
			Shows("Line: \"Raised for those they took. Leave a stone on it, if you would remember them.\"");
			Play("key E; wait 1.5; key E; wait 3");
			Assert.DoesNotContain("DialogueScroll", Screen);
			Shows("StandingStone: sprite:StandingStone", "HelpButton");
			// The help overlay stops the time: Tahira stays where she is while it is up.
			Vector3 at = Units.Tahira.instance.transform.position;
			Play("key F1; key D 0.5");
			Shows("HelpText");
			Assert.Equal(at, Units.Tahira.instance.transform.position);
			Assert.Empty(Host.errors);
			// An Unlock or a Lock line without its argument leaves the conversation parsed.
			Assert.Single(ScriptParser.ParseScript(new TextAsset("<Conversations><Conversation ID=\"4\"><Fields><Field><Title>Chapter</Title><Value>1</Value></Field></Fields>"
				+ "<DialogEntries><DialogEntry ID=\"0\"><Fields><Field><Title>Actor</Title><Value>1</Value></Field></Fields><UserScript>Unlock\nLock</UserScript></DialogEntry>"
				+ "</DialogEntries></Conversation></Conversations>"), 1, StoryActors.instance));
		}

		[Fact]
		public void TimedLinesTurnOnceAHoldWhenTheTimingIsSetTwice()
		{
			// One timer runs: after a hold the next line shows, not the one after it.
			Play(Start + "; key D 0.8; key E; wait 3");
			StoryManager.instance.TogglePlayerInteraction(false);
			StoryManager.instance.TogglePlayerInteraction(false);
			Play("wait 2.3");
			Shows("Line: \"Then let it show me.\" #FFFFFFFF");
		}

		[Fact]
		public void ANewConversationKeepsTheScrollTheLastOneIsClosing()
		{
			// The last key ends the stone's conversation; the cairn's starts as its scroll closes.
			Play(Start + "; key D 0.8; key E; wait 3; key E; wait 1.5; key E; wait 1.5; key Alpha2; wait 1.5; key E; wait 1.5; key E");
			StoryManager.instance.StartConversation(2);
			Play("wait 1.5");
			Shows("Line: \"For those they took. I will remember you.\" #FFFFFFFF", "Portrait: image:Tahira");
		}

		[Fact]
		public void LevelStepsRunInOrderAndWithoutAStoneOnTheCairnTheLevelFadesOut()
		{
			Play(Start + "; key D 2.5; wait 1.5");
			Shows("Tahira: sprite:Tahira @(11.53,0)", "ObjectivesText: \" - Look at the standing stone.\\n\"");
			Assert.DoesNotContain("FaderOverlay", Screen);
			// Looking at the stone meets its objective: the path's takes its place, shown with the
			// rest of the HUD once the flashback gives her control back.
			Play("key A 1.7; key E; wait 3; " + ShortTalk);
			Shows("ObjectivesText: \" - Follow the path east.\\n\"");
			Play("key D 1.2; wait 1.85");
			Shows("FaderOverlay: image:FaderOverlay #000000");
			Assert.DoesNotContain("SceneName", Screen);
			Play("wait 1.5");
			Shows("Map: sprite:Map");
			Assert.Empty(Save("Profile1.sav").Descendants("CairnStones"));
			Assert.Equal("2", Save("Profile1.sav").Element("Scene").Value);
		}

		[Fact]
		public void CameraFollowsJumpsShakesPansAndZoomsAndALeftStoneEndsTheLevelOnATitleCard()
		{
			Play(Start);
			Shows("Main Camera: view @(0,0) size 5.4", "DistantHills: sprite:DistantHills @(0,3)");
			Play("key D 0.8; key E; wait 0.3");
			Assert.NotEqual(Vector3.zero, Camera.main.transform.localPosition);
			Play("wait 2.7");
			Assert.Equal(Vector3.zero, Camera.main.transform.localPosition);
			Shows("Main Camera: view @(3,0) size 5.4", "BurningValley");
			Play(ShortTalk + "; key A 1.3; wait 0.5");
			Shows("Main Camera: view @(-2.31,0) size 5.4", "DistantHills: sprite:DistantHills @(-1.16,3)");
			// A stone set on the cairn plays Tahira's words by themselves: the first line keeps a
			// decision, the second pans the camera east.
			// Tahira stands while they play, and the camera follows her again after them.
			Play("key E; wait 1; key A 0.3");
			Shows("Line: \"For those they took. I will remember you.\"", "Tahira: sprite:Tahira @(-2.31,0)");
			Play("wait 2.5");
			Shows("Line: \"And the camp to the east will answer for you.\"", "Main Camera: view @(6,0) size 5.4");
			Play("wait 2; key A 0.3");
			Assert.DoesNotContain("DialogueScroll", Screen);
			Shows("Tahira: sprite:Tahira @(-3.69,0)", "Main Camera: view @(-3.69,0) size 5.4");
			Play("key D 2.4; wait 1.5");
			Shows("Main Camera: view @(11,0) size 8.1");
			Play("wait 1");
			Shows("FaderOverlay: image:FaderOverlay #000000FF", "SceneName: \"The Wilds\" #FFFFFFFF", "SceneLocation: \"A stone left for the fallen\" #FFFFFFFF");
			Play("wait 3");
			Shows("Map: sprite:Map");
			Assert.Equal("1", Save("Profile1.sav").Descendants("CairnStones").Single().Value);
			Assert.Equal("1", Save("Profile1.sav").Descendants("Remembered").Single().Value);
			// Both interactions of the Wilds are kept for the achievement for all six.
			Assert.Equal("110000", Save("Profile1.sav").Descendants("AllTheThings").Single().Value);
		}
	}
}
