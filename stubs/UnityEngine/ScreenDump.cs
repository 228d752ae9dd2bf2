// Part of a stand-in for the Unity engine, not Unity itself: in place of a renderer, the host can
// print what the screen shows.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
	public static partial class Host
	{
		/// <summary>What the screen shows, one line per active object in hierarchy order (indented by
		/// depth) that shows something itself or below it: its enabled Texts ("text"), Images
		/// (image:sprite) and SpriteRenderers (sprite:name @(x,y) world position), each with its
		/// colour as #RRGGBBAA. Fully transparent ones are left out. Enabled cameras show where
		/// they look (view @(x,y) and orthographic size). An enabled Animator's bool parameters
		/// follow at the end of a shown object's line (animator Name=True, Other=False).</summary>
		public static string DumpScreen()
		{
			StringBuilder sb = new StringBuilder();
			foreach (GameObject go in Engine.s_Objects.ToArray())
				if ((object)go.m_Transform.m_Parent == null)
					Dump(go, 0, sb);
			return sb.ToString();
		}

		static bool Dump(GameObject go, int depth, StringBuilder sb)
		{
			if (!go.activeInHierarchy)
				return false;
			List<string> parts = new List<string>();
			string animator = null;
			foreach (Component c in go.m_Components)
			{
				Animator a = c as Animator;
				if (a != null && a.enabled && a.bools.Any())
					animator = "animator " + string.Join(", ", a.bools);
				Text text = c as Text;
				Image image = c as Image;
				SpriteRenderer sprite = c as SpriteRenderer;
				Camera camera = c as Camera;
				if (text != null && text.enabled && text.color.a > 0f && !string.IsNullOrEmpty(text.text))
					parts.Add("\"" + text.text.Replace("\n", "\\n") + "\" " + Hex(text.color));
				else if (image != null && image.enabled && image.color.a > 0f)
					parts.Add("image:" + (image.sprite != null ? image.sprite.name : "none") + " " + Hex(image.color));
				else if (sprite != null && sprite.enabled && sprite.sprite != null && sprite.color.a > 0f)
					parts.Add(string.Format(CultureInfo.InvariantCulture, "sprite:{0} @({1:0.##},{2:0.##}) {3}", sprite.sprite.name, sprite.transform.position.x, sprite.transform.position.y, Hex(sprite.color)));
				else if (camera != null && camera.enabled)
					parts.Add(string.Format(CultureInfo.InvariantCulture, "view @({0:0.##},{1:0.##}) size {2:0.##}", camera.transform.position.x, camera.transform.position.y, camera.orthographicSize));
			}
			int start = sb.Length;
			bool shown = parts.Count > 0;
			if (animator != null)
				parts.Add(animator);
			sb.Append(' ', depth * 2).Append(go.name);
			if (parts.Count > 0)
				sb.Append(": ").Append(string.Join("; ", parts.ToArray()));
			sb.Append('\n');
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				shown |= Dump(child.m_GameObject, depth + 1, sb);
			if (!shown)
				sb.Length = start;
			return shown;
		}

		static string Hex(Color c)
		{
			StringBuilder sb = new StringBuilder("#");
			for (int i = 0; i < 4; i++)
				sb.Append(Mathf.RoundToInt(Mathf.Clamp01(c[i]) * 255f).ToString("X2"));
			return sb.ToString();
		}
	}
}
