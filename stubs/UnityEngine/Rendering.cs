// Part of a stand-in for the Unity engine, not Unity itself: sprites, textures, renderers,
// cameras, canvases, animators, 2D colliders and text assets. Nothing is drawn; ScreenDump
// prints what would be on screen.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>A texture; every texture here is a blank placeholder, opaque white all over.</summary>
	public class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Color GetPixel(int x, int y)
		{
			return Color.white;
		}
	}

	/// <summary>A region of a texture.</summary>
	public class Sprite : Object
	{
		public Rect rect { get; private set; }
		public Texture2D texture { get; private set; }

		/// <summary>Unity's form; the pivot is not kept (the RectTransform's pivot is what the game reads).</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, m_Name = texture.name };
		}

		/// <summary>Host side: a blank placeholder sprite, the whole of an opaque white texture of
		/// its size; both carry the name.</summary>
		public static Sprite Blank(string name, int width, int height)
		{
			return Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
		}
	}

	/// <summary>Keeps the vectors set on it by name.</summary>
	public class Material : Object
	{
		readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();

		public void SetVector(string name, Vector4 value)
		{
			m_Vectors[name] = value;
		}

		public Vector4 GetVector(string name)
		{
			Vector4 value;
			m_Vectors.TryGetValue(name, out value);
			return value;
		}
	}

	public class Renderer : Component
	{
		static readonly List<string> s_SortingLayers = new List<string> { "Default" };

		public bool enabled = true;
		Material m_Material;
		[SerializeField] int m_SortingLayerID;

		/// <summary>This renderer's own material, made on first use.</summary>
		public Material material
		{
			get { return m_Material ?? (m_Material = new Material { name = name + " (Instance)" }); }
			set { m_Material = value; }
		}

		/// <summary>Layer ids are given out by name as layers are first named; "Default" is 0.</summary>
		public int sortingLayerID
		{
			get { return m_SortingLayerID; }
			set { m_SortingLayerID = value >= 0 && value < s_SortingLayers.Count ? value : 0; }
		}

		public string sortingLayerName
		{
			get { return s_SortingLayers[m_SortingLayerID]; }
			set
			{
				if (!s_SortingLayers.Contains(value))
					s_SortingLayers.Add(value);
				m_SortingLayerID = s_SortingLayers.IndexOf(value);
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	/// <summary>An orthographic camera looking down +z; its view is centred on its position and
	/// spans 2 * orthographicSize world units vertically across its pixelRect.</summary>
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0, 0, 1, 1);

		/// <summary>The first enabled camera on an active object.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
					if (camera.enabled)
						return camera;
				return null;
			}
		}

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}

		public float aspect
		{
			get { Rect pixels = pixelRect; return pixels.width / pixels.height; }
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Rect pixels = pixelRect;
			Vector3 centre = transform.position;
			float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
			return new Vector3(pixels.x + (position.x - centre.x + halfWidth) / (2f * halfWidth) * pixels.width,
				pixels.y + (position.y - centre.y + halfHeight) / (2f * halfHeight) * pixels.height, position.z - centre.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect pixels = pixelRect;
			Vector3 centre = transform.position;
			float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
			return new Vector3(centre.x + ((position.x - pixels.x) / pixels.width * 2f - 1f) * halfWidth,
				centre.y + ((position.y - pixels.y) / pixels.height * 2f - 1f) * halfHeight, centre.z + position.z);
		}
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	/// <summary>Holds its settings. As drawing does, a screen-space root canvas follows the main
	/// camera after each frame: it sits on the camera's x and y, scaled so that one of its units is
	/// a pixel of a 1080-high screen at the camera's size (0.01 at size 5.4).</summary>
	public class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public float planeDistance = 100f;
		public float scaleFactor = 1f;

		internal static void FollowCamera()
		{
			Camera camera = Camera.main;
			if (camera == null)
				return;
			Vector3 at = camera.transform.position;
			foreach (Canvas canvas in FindObjectsOfType<Canvas>())
			{
				Transform t = canvas.transform, up = t.parent;
				while ((object)up != null && up.GetComponent<Canvas>() == null)
					up = up.parent;
				if (canvas.renderMode == RenderMode.WorldSpace || (object)up != null)
					continue;
				t.position = new Vector3(at.x, at.y, t.position.z);
				float scale = camera.orthographicSize / 540f;
				Vector3 parent = (object)t.parent == null ? Vector3.one : t.parent.lossyScale;
				t.localScale = new Vector3(scale / parent.x, scale / parent.y, t.localScale.z);
			}
		}
	}

	/// <summary>An animator controller; the stand-in plays no animation.</summary>
	public class RuntimeAnimatorController : Object
	{
	}

	/// <summary>Keeps the parameters set on it (a trigger reads as a true bool once set); plays
	/// no animation. The screen dump prints its bools beside its object.</summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> m_Parameters = new Dictionary<string, bool>();
		readonly HashSet<string> m_Triggers = new HashSet<string>();

		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;

		public void SetBool(string name, bool value)
		{
			m_Parameters[name] = value;
			m_Triggers.Remove(name);
		}

		public bool GetBool(string name)
		{
			bool value;
			return m_Parameters.TryGetValue(name, out value) && value;
		}

		public void SetTrigger(string name)
		{
			m_Parameters[name] = true;
			m_Triggers.Add(name);
		}

		/// <summary>The bool parameters set so far, as name=value in the order first set.</summary>
		internal IEnumerable<string> bools
		{
			get
			{
				foreach (KeyValuePair<string, bool> p in m_Parameters)
					if (!m_Triggers.Contains(p.Key))
						yield return p.Key + "=" + p.Value;
			}
		}

		/// <summary>Evaluates the animator; with no animation there is nothing to apply.</summary>
		public void Update(float deltaTime)
		{
		}
	}

	/// <summary>A 2D collider taken as a box of <c>size</c> around the transform's position plus
	/// <c>offset</c>, both scaled by the transform.</summary>
	public class Collider2D : Behaviour
	{
		public Vector2 offset;
		public Vector2 size = new Vector2(1f, 1f);

		public Bounds bounds
		{
			get
			{
				Vector3 scale = transform.lossyScale, position = transform.position;
				return new Bounds(new Vector3(position.x + offset.x * scale.x, position.y + offset.y * scale.y, position.z),
					new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0f));
			}
		}
	}

	/// <summary>A text file's contents.</summary>
	public class TextAsset : Object
	{
		public string text { get; private set; }

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			this.text = text;
		}
	}

	public static partial class Resources
	{
		/// <summary>A .png file becomes a blank texture of the image's size, any other file a
		/// TextAsset of its text; either is named after the file.</summary>
		static partial void LoadFile(string file, ref Object asset)
		{
			if (Path.GetExtension(file).ToLowerInvariant() == ".png")
			{
				byte[] b = File.ReadAllBytes(file);
				asset = b.Length < 24 ? new Texture2D(0, 0) : new Texture2D(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
			}
			else
				asset = new TextAsset(File.ReadAllText(file));
			asset.name = Path.GetFileNameWithoutExtension(file);
		}
	}
}
