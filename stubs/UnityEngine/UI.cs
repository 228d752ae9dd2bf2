// Part of a stand-in for the Unity engine, not Unity itself: the UI graphics the game uses.
// Nothing is drawn; ScreenDump prints them.
namespace UnityEngine.UI
{
	/// <summary>A UI element drawn in a colour; its object gets a RectTransform.</summary>
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
	}

	public class Image : Graphic
	{
		public Sprite sprite;

		/// <summary>Sizes the rect to the sprite's pixel size.</summary>
		public void SetNativeSize()
		{
			if (sprite != null)
				((RectTransform)transform).sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	/// <summary>A drop shadow under a graphic.</summary>
	public class Shadow : MonoBehaviour
	{
		public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
	}

	/// <summary>An outline round a graphic.</summary>
	public class Outline : Shadow
	{
	}
}
