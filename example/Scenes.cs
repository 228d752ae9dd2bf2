// The build scenes, made in code as Unity's scene loading would make them: the objects, their
// components and serialized field values, with blank placeholder art.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Echoes.AudioTools;
using UnityEngine;
using UnityEngine.UI;
using Layer = Echoes.TransparencyButton.Layer;

namespace Echoes.Example
{
	/// <summary>
	/// Build index 0 is the boot scene (Boot.cs); 1 the menu backdrop and first level, 2 the map
	/// interlude (Levels.cs) and 3 the battle (Battle.cs). UI sits under canvases scaled 0.01, so
	/// its local units are pixels of a 1920x1080 screen seen by a camera of size 5.4 at the
	/// origin, where every level's camera starts. Each clickable element gets a slot of its own
	/// (the boot scene's take rows 0 to 17, a level's from row 18 at the bottom) so that none
	/// overlap and clicks stay on the screen, where the battle camera does not edge-scroll.
	/// </summary>
	public static partial class Scenes
	{
		static int s_Slot;
		static Sprite s_Checked, s_Unchecked;

		/// <summary>Adds the builders in build order and the bundle of story actors.</summary>
		public static void Register()
		{
			s_Checked = Sprite.Blank("Checked", 160, 40);
			s_Unchecked = Sprite.Blank("Unchecked", 160, 40);
			Host.AddScene(Boot);
			Host.AddScene(Wilds);
			Host.AddScene(Map);
			Host.AddScene(Battle);
			Host.AddBundle("Bundles/story_actors.hd", Actors());
			foreach(string unit in new[] { "tahira", "knight", "light_mercenary", "heavy_mercenary", "barbarian", "barbarian_chief", "archer" })
				Host.AddBundle("Bundles/Units/" + unit + ".hd", new RuntimeAnimatorController { name = unit });
			foreach(string effect in new[] { "tahira_spec_vertical_1", "tahira_spec_vertical_2" })
				Host.AddBundle("Bundles/Effects/" + effect + ".hd", new RuntimeAnimatorController { name = effect });
		}

		/// <summary>A data file of src/Data, copied beside the program.</summary>
		static TextAsset Data(string file)
		{
			return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file))) { name = Path.GetFileNameWithoutExtension(file) };
		}

		#region Objects
		static GameObject Obj(string name, Transform parent = null, bool active = true)
		{
			GameObject go = new GameObject(name);
			if(parent)
				go.transform.SetParent(parent, false);
			go.SetActive(active);
			return go;
		}

		static T Add<T>(GameObject go, params object[] fields) where T : Component
		{
			T c = go.AddComponent<T>();
			Set(c, fields);
			return c;
		}

		/// <summary>Sets serialized fields from name, value pairs.</summary>
		static void Set(object target, params object[] fields)
		{
			for(int i = 0; i < fields.Length; i += 2)
				Host.SetField(target, (string)fields[i], fields[i + 1]);
		}

		/// <summary>An instance of a serializable class nested in T, with fields set.</summary>
		static object Nested<T>(string type, params object[] fields)
		{
			object o = Activator.CreateInstance(typeof(T).GetNestedType(type, BindingFlags.Public | BindingFlags.NonPublic), true);
			Set(o, fields);
			return o;
		}

		static Array ArrayOf<T>(string type, params object[] items)
		{
			Array a = Array.CreateInstance(typeof(T).GetNestedType(type, BindingFlags.NonPublic), items.Length);
			Array.Copy(items, a, items.Length);
			return a;
		}

		/// <summary>A canvas root for UI: its children's local units are screen pixels.</summary>
		static Transform Canvas(string name, Transform parent = null)
		{
			GameObject go = Obj(name, parent);
			go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
			go.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
			return go.transform;
		}

		static GameObject UI(string name, Transform parent, int w = 160, int h = 40, bool active = true)
		{
			GameObject go = Obj(name, parent, active);
			go.AddComponent<RectTransform>().sizeDelta = new Vector2(w, h);
			return go;
		}

		static Text Label(string name, Transform parent, string text, bool active = true)
		{
			Text t = UI(name, parent, 160, 40, active).AddComponent<Text>();
			t.text = text;
			return t;
		}

		static Image Pic(string name, Transform parent, int w = 160, int h = 40, bool active = true, Sprite sprite = null)
		{
			Image i = UI(name, parent, w, h, active).AddComponent<Image>();
			i.sprite = sprite ?? Sprite.Blank(name, w, h);
			return i;
		}

		/// <summary>Puts the object on the next free slot of the screen (world units).</summary>
		static void Place(GameObject go)
		{
			int n = s_Slot++;
			go.transform.position = new Vector3(-8.6f + n % 10 * 1.9f, 4.9f - n / 10 * 0.5f, 0f);
		}

		/// <summary>A ScreenSpaceButton with a label, on a slot of its own.</summary>
		static ScreenSpaceButton Button(string name, Transform parent, string label, Layer layer, Sprite sprite = null, Inputs.Key hotkey = Inputs.Key.None)
		{
			Image image = Pic(name, parent, 160, 40, true, sprite);
			Place(image.gameObject);
			ScreenSpaceButton b = Add<ScreenSpaceButton>(image.gameObject, "m_Layer", layer, "m_Hotkey", hotkey);
			if(label != null)
				Label("Label", image.transform, label);
			return b;
		}

		/// <summary>A text that is its own button (dropdown entries, dialogue options).</summary>
		static ImagelessButton TextButton(string name, Transform parent, string text, Layer layer)
		{
			Text t = Label(name, parent, text);
			Place(t.gameObject);
			return Add<ImagelessButton>(t.gameObject, "m_Layer", layer);
		}

		static CheckBox Box(string name, Transform parent, string label, Layer layer)
		{
			return Add<CheckBox>(Button(name, parent, label, layer, s_Unchecked).gameObject, "m_UncheckedImage", s_Unchecked, "m_CheckedImage", s_Checked);
		}

		/// <summary>A radio group of buttons, each with a text shown while it is chosen.</summary>
		static CheckBoxManager Radio(string name, Transform parent, string[] labels, string[] texts, Layer layer)
		{
			GameObject go = Obj(name, parent);
			ScreenSpaceButton[] boxes = labels.Select((l, i) => Button(name + i, go.transform, l, layer, s_Unchecked)).ToArray();
			GameObject[] shown = texts.Select((t, i) => Label(name + "Text" + i, go.transform, t, false).gameObject).ToArray();
			return Add<CheckBoxManager>(go, "m_Checkboxes", boxes, "m_Texts", shown,
				"m_InactiveSprites", new[] { s_Unchecked, null, null }, "m_ActiveSprites", new[] { s_Checked, null, null });
		}

		/// <summary>A horizontal slider: the track takes the slot, the handle moves 100 pixels
		/// either side of its centre.</summary>
		static ScreenSpaceSlider Slider(string name, Transform parent)
		{
			Image track = Pic(name, parent, 200, 10);
			Place(track.gameObject);
			return Add<ScreenSpaceSlider>(Pic(name + "Handle", track.transform, 20, 40).gameObject, "m_Range", new Vector2(-100f, 100f));
		}

		/// <summary>A panel that blocks the layers up to its own while it is shown.</summary>
		static Transform Panel(string name, Transform parent, Layer blocks, bool active = false)
		{
			GameObject go = Obj(name, parent, active);
			Add<ButtonBlocker>(go, "m_Layer", blocks);
			return go.transform;
		}

		/// <summary>A silent clip of the length.</summary>
		static AudioSource Source(GameObject go, float seconds, bool loop = false)
		{
			AudioSource a = go.AddComponent<AudioSource>();
			a.playOnAwake = false;
			a.loop = loop;
			a.clip = AudioClip.Create(go.name, (int)(seconds * 44100), 1, 44100, false);
			return a;
		}

		static AudioSource2D Sound(string name, Transform parent, ExtendedAudioSource.MixerType mixer, float seconds)
		{
			GameObject go = Obj(name, parent);
			Source(go, seconds);
			return Add<AudioSource2D>(go, "m_Mixer", mixer);
		}

		static MusicSource Music(string name, Transform parent, float seconds, bool loop = true)
		{
			GameObject go = Obj(name, parent);
			MusicData data = Add<MusicData>(go, "m_Intro", Source(go, seconds, loop));
			return Add<MusicSource>(go, "m_Sources", new[] { data }, "m_Mixer", ExtendedAudioSource.MixerType.Music);
		}

		/// <summary>Every graphic under the object, as the editor's fade-group tool collects them.</summary>
		static Graphic[] Graphics(Component root)
		{
			return root.GetComponentsInChildren<Graphic>(true);
		}

		static Camera MainCamera(float x = 0f, float y = 0f)
		{
			// Under a container, as in the scenes' camera rig: pans move the container, and a screen
			// shake added later moves only the camera inside it.
			GameObject go = Obj("Main Camera", Obj("Camera Container").transform);
			go.transform.parent.position = new Vector3(x, y, -10f);
			go.AddComponent<AudioListener>();
			Camera camera = go.AddComponent<Camera>();
			camera.orthographicSize = 5.4f;
			return camera;
		}
		#endregion
	}
}
