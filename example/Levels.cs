// Build indexes 1 to 3: small made-up levels that put the jobs on a path.
using Echoes.AudioTools;
using Echoes.GameManagement;
using Echoes.Triggers;
using UnityEngine;

namespace Echoes.Example
{
	public static partial class Scenes
	{
		/// <summary>The story actors bundle's prefab.</summary>
		static GameObject Actors()
		{
			GameObject go = Host.Prefab("StoryActors");
			go.AddComponent<StoryActors>();
			return go;
		}

		static SceneSettings Settings(int index, int combatIndex = -1)
		{
			return Add<SceneSettings>(Obj("SceneSettings"), "m_SceneIndex", index, "m_CombatIndex", combatIndex);
		}

		public static void Wilds()
		{
			s_Slot = 200;
			MainCamera();
			Settings(1);
			GameObject triggers = Obj("Triggers");
			triggers.AddComponent<SceneTriggerManager>();
			MusicSource music = Music("WildsMusic", triggers.transform, 60f);
			ChangeMusic play = Add<ChangeMusic>(Obj("PlayMusic", triggers.transform), "m_NewSources", new[] { music });
			SplitOnStartupMenuState hold = Add<SplitOnStartupMenuState>(Obj("HoldForMenu", triggers.transform), "m_SequenceIfActive", play, "m_SequenceIfInactive", play);
			Add<AdventureCheckpoint>(Obj("Checkpoint1", triggers.transform), "m_Index", 1, "m_SetupTrigger", hold);
		}

		public static void Map()
		{
			s_Slot = 400;
			MainCamera();
		}

		public static void Battle()
		{
			s_Slot = 600;
			MainCamera();
			Settings(3, 1);
		}
	}
}
