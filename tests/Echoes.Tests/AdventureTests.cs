/*
 * Drives Tahira and the adventure interaction triggers frame by frame through Host, then checks
 * positions, sprites and completion counts. The constructor rebuilds Inputs, Tahira and an idle
 * StoryManager for each test, and Dispose destroys every Host object and steps once so the next
 * test starts from an empty scene. Keys are looked up through Inputs so presses follow the
 * bindings given here, and tests move Tahira by setting her position between steps to enter and
 * leave reach.
 */
using System;
using Echoes.Triggers;
using Echoes.Units;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>Adventure walking and interaction: Tahira, InteractableObject, ObjectInteraction, CollisionInteraction.</summary>
	public class AdventureTests : IDisposable
	{
		/// <summary>Counts its activations and finishes at once, so a completion it ends is immediate.</summary>
		public class CountTrigger : BaseTrigger
		{
			public int count;
			/// <summary>
			/// Finishing inside Activate means a completion sequence that runs this trigger is done
			/// in the same call, so counts can be asserted straight after a step.
			/// </summary>
			public override void Activate() { count++; Finish(); }
		}

		readonly Tahira m_Tahira;

		/// <summary>Inputs with Interact on E and Right on D, Tahira at (5, 0), and an idle StoryManager.</summary>
		public AdventureTests()
		{
			Host.Reset();
			GameTest.ForgetEarlierRuns();
			// Tests never write key codes themselves; Key reads them back from Inputs, so only
			// these bindings decide which keys are pressed.
			string bindings = "<Bindings><Adventure><Binding InputType=\"6\" KeyCode=\"101\"/><Binding InputType=\"11\" KeyCode=\"100\"/></Adventure></Bindings>";
			Host.Add<Inputs>(new GameObject("Inputs"), i => Host.SetField(i, "m_DefaultBindings", new TextAsset(bindings)));
			m_Tahira = Host.Add<Tahira>(new GameObject("Tahira"), null);
			// The z of -3 is asserted unchanged after walking, so movement must touch only x and
			// y.
			m_Tahira.transform.position = new Vector3(5, 0, -3);
			GameObject story = new GameObject("Story");
			Host.Add<StoryManager>(story, s =>
			{
				Host.SetField(s, "m_CurrentImage", story.AddComponent<UnityEngine.UI.Image>());
				Host.SetField(s, "m_PreviousImage", new GameObject("Previous").AddComponent<UnityEngine.UI.Image>());
				Host.SetField(s, "m_TextClones", new UnityEngine.UI.Text[0]);
				Host.SetField(s, "m_TextObjects", new UnityEngine.UI.Text[0]);
			});
			// The constructor asserts that StoryManager is idle after the bundle load and three
			// steps, so a test fails at once if that setup does not settle.
			GameManagement.AssetBundleLoader.instance.StartBundleLoad();
			Host.Step(3);
			Assert.True(StoryManager.instance.idle);
		}

		public void Dispose()
		{
			foreach (GameObject go in Host.objects)
				UnityEngine.Object.Destroy(go);
			Host.Step();
		}

		static KeyCode Key(Inputs.Key key) { return Inputs.instance.GetKeyCode(key); }

		[Fact]
		public void TahiraWalksWhileTheKeyIsHeldAndStops()
		{
			// Holding Right for 0.5 s from x = 5 must end between 6.5 and 8, a speed of roughly 3
			// to 6 units a second.
			Host.KeyDown(Key(Inputs.Key.Right));
			Host.Run(0.5f);
			float x = m_Tahira.transform.position.x;
			Assert.InRange(x, 6.5f, 8f);
			Assert.Equal(0f, m_Tahira.transform.position.y);
			Host.KeyUp(Key(Inputs.Key.Right));
			// Two steps after release let the walk stop before x is read; a further 0.5 s must
			// then leave x exactly the same.
			Host.Step(2);
			x = m_Tahira.transform.position.x;
			Host.Run(0.5f);
			Assert.Equal(x, m_Tahira.transform.position.x);
			Assert.Equal(-3f, m_Tahira.transform.position.z);
		}

		[Theory]
		[InlineData(false, 1)]
		[InlineData(true, 2)]
		public void ObjectInReachHighlightsAndRunsItsInteraction(bool repeatable, int runs)
		{
			Sprite shut = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
			Sprite hover = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
			GameObject thing = new GameObject("Chest");
			thing.AddComponent<SpriteRenderer>().sprite = shut;
			thing.AddComponent<Collider2D>();
			InteractableObject interactable = Host.Add<InteractableObject>(thing, o => Host.SetField(o, "m_HoverSprite", hover));
			CountTrigger done = new GameObject("Done").AddComponent<CountTrigger>();
			ObjectInteraction interaction = Host.Add<ObjectInteraction>(new GameObject("Open"), o =>
			{
				Host.SetField(o, "m_InteractableObject", interactable);
				Host.SetField(o, "m_Repeatable", repeatable);
				Host.SetField(o, "m_CompletionSequence", done);
			});
			Host.Step();
			interaction.Activate();
			for (int press = 0; press < 2; press++)
			{
				m_Tahira.transform.position = new Vector3(5, 0, -3);
				Host.Step();
				// Going out to x = 5 and back to 0.8 makes each press a fresh entry into the
				// chest's reach around the origin.
				m_Tahira.transform.position = new Vector3(0.8f, 0, -3);
				Host.Step();
				// A one-shot interaction highlights only before its first press; a repeatable one
				// highlights again on the second, giving 1 or 2 runs.
				Assert.Equal(press == 0 || repeatable ? hover : shut, thing.GetComponent<SpriteRenderer>().sprite);
				Host.Tap(Key(Inputs.Key.Interact));
				Host.Step(2);
				// After each press the chest goes back to its plain sprite whether or not the
				// interaction can run again.
				Assert.Equal(shut, thing.GetComponent<SpriteRenderer>().sprite);
			}
			Assert.Equal(runs, done.count);
		}

		/// <summary>A collision interaction on a door's collider that runs the counter when completed.</summary>
		static CollisionInteraction Door(CountTrigger done, bool repeatable)
		{
			// The door object stays at the origin, which is the point Tahira walks to or is placed
			// on.
			Collider2D door = new GameObject("Door").AddComponent<Collider2D>();
			return Host.Add<CollisionInteraction>(new GameObject("Enter"), c =>
			{
				Host.SetField(c, "m_Collider", door);
				Host.SetField(c, "m_Repeatable", repeatable);
				Host.SetField(c, "m_CompletionSequence", done);
			});
		}

		[Fact]
		public void EnteringTheColliderCompletesTheCollisionInteraction()
		{
			CountTrigger done = new GameObject("Done").AddComponent<CountTrigger>();
			CollisionInteraction enter = Door(done, false);
			bool arrived = false;
			m_Tahira.OnMoveEnd += () => arrived = true;
			enter.Activate();
			// Walking from (5, 0) to the origin carries Tahira into the door's collider; OnMoveEnd
			// proves she arrived within the 3 s.
			m_Tahira.TahiraMove(Vector2.zero, true);
			Host.Run(3f);
			Assert.True(arrived);
			Assert.Equal(1, done.count);
			Assert.True(enter.complete);
		}

		[Fact]
		public void ARepeatableCollisionInteractionDisabledOnceRunsOncePerEntry()
		{
			CountTrigger done = new GameObject("Done").AddComponent<CountTrigger>();
			CollisionInteraction enter = Door(done, true);
			enter.Activate();
			// Activating again after Disable must rearm the interaction, otherwise neither entry
			// below would count.
			enter.Disable();
			enter.Activate();
			for (int entry = 0; entry < 2; entry++)
			{
				m_Tahira.transform.position = Vector3.zero;
				Host.Step();
				m_Tahira.transform.position = new Vector3(5, 0, -3);
				Host.Step();
			}
			// Each entry spends one step inside the collider; a count of 2 means one run for each
			// of the two entries.
			Assert.Equal(2, done.count);
		}
	}
}
