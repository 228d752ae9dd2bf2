/*
 * Draws outlines around groups of grid cells as UI images, one image per exposed cell edge, and
 * fades those images in and out. Each BuildBorder call returns the images it made, and the caller
 * later passes that same list object to Fade or Recycle, because fade entries are matched by list
 * reference. Update advances every active fade once per frame. Recycled images go into a queue,
 * and SetupTile draws from that queue before creating new objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
  public class BorderBuilder : MonoBehaviour
  {
    private const string _Border = "Border";
    private const string _Tile = "Tile";
    private const float _FadeTime = 0.15f;
    #region Sprite Enum
    // 0 is Fill
    private const int _Fill = 0;
    // 1 is TopLeft
    private const int _TopLeft = 1;
    // 2 is TopRight
    private const int _TopRight = 2;
    // 3 is BotLeft
    private const int _BotLeft = 3;
    // 4 is BotRight
    private const int _BotRight = 4;
    #endregion
    [SerializeField]
    private Sprite[] m_Sprites = new Sprite[5];
    private Queue<Image> m_RecycleTiles = new Queue<Image>();
    private List<FadeStructure> m_CurrentFades = new List<FadeStructure>();

    /// <summary>
    /// One running fade over a list of images, stepped each frame by Update until ContinueFade
    /// reports it done.
    /// </summary>
    private class FadeStructure
    {
      private float startAlpha;
      private float endAlpha;
      private float time;
      private float currentTime;
      public bool recycleOnFinish;
      public List<Image> images;

      public FadeStructure(List<Image> i) {
        images = i;
      }

      public void SetFade(bool fadeIn, bool setStartColor, bool recycle, float timeOverride = -1) {
        if (images == null || images.Count == 0) {
          return;
        }
        if (timeOverride < 0f) {
          timeOverride = _FadeTime;
        }
        // Without setStartColor the fade continues from the first image's current alpha, so a
        // reversed fade picks up where the old one left off.
        startAlpha = setStartColor ? 
                     (fadeIn ? 0 : 1) : 
                     images[0].color.a;
        endAlpha = fadeIn ? 1 : 0;
        // Duration scales with the alpha distance left: with the default 0.15 s, fading in from
        // alpha 0.4 takes 0.15 × 0.6 = 0.09 s. When start already equals end, the duration is zero
        // and the next frame finishes it.
        time = timeOverride * Mathf.Abs(startAlpha - endAlpha);
        currentTime = 0f;
        recycleOnFinish = recycle;
        if (setStartColor) {
          float correctAlpha = startAlpha;
          for (int i = 0; i < images.Count; ++i) {
            Color outColor = images[i].color;
            outColor.a = correctAlpha;
            images[i].color = outColor;
          }
        }
      }

      public bool ContinueFade() {
        currentTime += Time.deltaTime;
        float alpha = Mathf.Lerp(startAlpha, endAlpha, currentTime / time);
        for (int i = 0; i < images.Count; ++i) {
          Color outColor = images[i].color;
          outColor.a = alpha;
          images[i].color = outColor;
        }
        return currentTime >= time;
      }
    }

    private static BorderBuilder _Instance = null;
    public static BorderBuilder instance {
      // A destroyed Unity object is not C# null, so ?? alone would keep returning it; OnDestroy
      // clears the field so the next access searches the scene again.
      get { return _Instance ?? (_Instance = FindObjectOfType<BorderBuilder>()); }
    }

    #region Unity Methods
    private void OnDestroy() {
      if (_Instance == this) {
        _Instance = null;
      }
    }

    private void Update() {
      // The index moves on only when nothing was removed, since RemoveAt shifts the next entry
      // into slot i.
      for (int i = 0; i < m_CurrentFades.Count;) {
        if (m_CurrentFades[i].ContinueFade()) {
          var finished = m_CurrentFades[i];
          m_CurrentFades.RemoveAt(i);
          if (finished.recycleOnFinish) {
            Recycle(finished.images);
          }
        } else {
          ++i;
        }
      }
    }
    #endregion

    #region Build
    /// <summary>
    /// Cells set in ignoreArea get no images, and an ignored neighbour counts as occupied, so no
    /// edge is drawn against it. Every other occupied cell gets an edge image on each side whose
    /// neighbour is empty or off the grid; a lone cell gets all four. Tiles start at alpha 0 unless
    /// visibleOnAwake is set, ready to be faded in.
    /// </summary>
    public List<Image> BuildBorder(bool[,] area, bool[,] ignoreArea, Color color, Transform parent, bool fill = false, bool visibleOnAwake = false) {
      var toReturn = new List<Image>();
      color.a = visibleOnAwake ? 1 : 0;
      for (int x = 0; x < area.GetLength(0); ++x) {
        for (int y = 0; y < area.GetLength(1); ++y) {
          if (!area[x, y]) {
            continue;
          }
          if (ignoreArea != null && ignoreArea[x, y]) {
            continue;
          }
          if (fill) {
            toReturn.Add(SetupTile(m_Sprites[_Fill], parent, x, y, color));
          }
          // The x−1 side uses the _BotLeft sprite, x+1 uses _TopRight, y−1 uses _BotRight and y+1
          // uses _TopLeft.
          if (x - 1 < 0 || (!area[x - 1, y] && (ignoreArea == null || !ignoreArea[x - 1, y]))) {
            toReturn.Add(SetupTile(m_Sprites[_BotLeft], parent, x, y, color));
          }
          if (x + 1 >= area.GetLength(0) || (!area[x + 1, y] && (ignoreArea == null || !ignoreArea[x + 1, y]))) {
            toReturn.Add(SetupTile(m_Sprites[_TopRight], parent, x, y, color));
          }
          if (y - 1 < 0 || (!area[x, y - 1] && (ignoreArea == null || !ignoreArea[x, y - 1]))) {
            toReturn.Add(SetupTile(m_Sprites[_BotRight], parent, x, y, color));
          }
          if (y + 1 >= area.GetLength(1) || (!area[x, y + 1] && (ignoreArea == null || !ignoreArea[x, y + 1]))) {
            toReturn.Add(SetupTile(m_Sprites[_TopLeft], parent, x, y, color));
          }
        }
      }
      return toReturn;
    }

    /// <summary>
    /// Same edge rules with null marking an empty cell, except that cells filled in ignoreArea are
    /// still drawn; ignoreArea only suppresses edges against its filled neighbours.
    /// </summary>
    public List<Image> BuildBorder<T>(T[,] area, T[,] ignoreArea, Color color, Transform parent, bool fill = false, bool visibleOnAwake = false) {
      var toReturn = new List<Image>();
      color.a = visibleOnAwake ? 1 : 0;
      for (int x = 0; x < area.GetLength(0); ++x) {
        for (int y = 0; y < area.GetLength(1); ++y) {
          if (area[x, y] == null) {
            continue;
          }
          if (fill) {
            toReturn.Add(SetupTile(m_Sprites[_Fill], parent, x, y, color));
          }
          if (x - 1 < 0 || (area[x - 1, y] == null && (ignoreArea == null || ignoreArea[x - 1, y] == null))) {
            toReturn.Add(SetupTile(m_Sprites[_BotLeft], parent, x, y, color));
          }
          if (x + 1 >= area.GetLength(0) || (area[x + 1, y] == null && (ignoreArea == null || ignoreArea[x + 1, y] == null))) {
            toReturn.Add(SetupTile(m_Sprites[_TopRight], parent, x, y, color));
          }
          if (y - 1 < 0 || (area[x, y - 1] == null && (ignoreArea == null || ignoreArea[x, y - 1] == null))) {
            toReturn.Add(SetupTile(m_Sprites[_BotRight], parent, x, y, color));
          }
          if (y + 1 >= area.GetLength(1) || (area[x, y + 1] == null && (ignoreArea == null || ignoreArea[x, y + 1] == null))) {
            toReturn.Add(SetupTile(m_Sprites[_TopLeft], parent, x, y, color));
          }
        }
      }
      return toReturn;
    }

    public List<Image> BuildBorder(IntVector2 tile, Color color, Transform parent, bool fill = false, bool visibleOnAwake = false) {
      var toReturn = new List<Image>();
      // A tile outside the grid yields an empty list; otherwise all four edges are drawn, since no
      // neighbours are tested.
      if (!Grid.instance.IsInGrid(tile)) {
        return toReturn;
      }
      color.a = visibleOnAwake ? 1 : 0;
      if (fill) {
        toReturn.Add(SetupTile(m_Sprites[_Fill], parent, tile.x, tile.y, color));
      }
      toReturn.Add(SetupTile(m_Sprites[_BotLeft], parent, tile.x, tile.y, color));
      toReturn.Add(SetupTile(m_Sprites[_TopRight], parent, tile.x, tile.y, color));
      toReturn.Add(SetupTile(m_Sprites[_BotRight], parent, tile.x, tile.y, color));
      toReturn.Add(SetupTile(m_Sprites[_TopLeft], parent, tile.x, tile.y, color));
      return toReturn;
    }

    public List<Image> BuildBorder(List<IntVector2> tiles, Color color, Transform parent, bool fill = false, bool visibleOnAwake = false) {
      // The area spans the whole grid; out-of-bounds tiles are dropped, and duplicates just set
      // the same cell again.
      var area = new bool[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
      for (int i = 0; i < tiles.Count; ++i) {
        if (Grid.instance.IsInBounds(tiles[i])) {
          area[tiles[i].x, tiles[i].y] = true;
        }
      }
      return BuildBorder(area, null, color, parent, fill, visibleOnAwake);
    }

    private Image SetupTile(Sprite sprite, Transform parent, int x, int y, Color c) {
      Image image;
      if (m_RecycleTiles.Count > 0) {
        image = m_RecycleTiles.Dequeue();
      } else {
        image = new GameObject(_Tile).AddComponent<Image>();
      }
      image.sprite = sprite;
      image.SetNativeSize();
      image.color = c;
      // Outline tiles never intercept pointer clicks. SetParent keeps the world position from
      // Grid.ToWorld instead of placing the tile relative to the parent.
      image.raycastTarget = false;
      image.transform.localScale = Vector3.one / 100f;
      image.transform.position = Grid.instance.ToWorld(x, y);
      image.transform.SetParent(parent, true);
      return image;
    }
    #endregion

    #region Other
    /// <summary>
    /// Hides and pools every image in the list, then clears the list, so the caller's list is empty
    /// afterwards; the images keep their old parent until SetupTile reuses them.
    /// </summary>
    public void Recycle(List<Image> recycleList) {
      if (recycleList == null) {
        return;
      }
      // Drops any active fade for this list so Update stops writing to pooled images.
      for (int i = 0; i < m_CurrentFades.Count; ++i) {
        if (m_CurrentFades[i].images == recycleList) {
          m_CurrentFades.RemoveAt(i);
          break;
        }
      }
      for (int i = 0; i < recycleList.Count; ++i) {
        Color outColor = recycleList[i].color;
        outColor.a = 0f;
        recycleList[i].color = outColor;
        m_RecycleTiles.Enqueue(recycleList[i]);
      }
      recycleList.Clear();
    }

    /// <summary>
    /// A list that is already fading has its entry retargeted instead of getting a second one, so
    /// two fades never fight over the same images. forceFade snaps the start alpha to fully out or
    /// fully in first.
    /// </summary>
    public void Fade(List<Image> fadeList, bool fadeIn, bool recycle = false, bool forceFade = false, float timeOverride = -1) {
      if (timeOverride < 0f) {
        timeOverride = _FadeTime;
      }
      for (int i = 0; i < m_CurrentFades.Count; ++i) {
        if (m_CurrentFades[i].images == fadeList) {
          m_CurrentFades[i].SetFade(fadeIn, forceFade, recycle, timeOverride);
          return;
        }
      }
      var toAdd = new FadeStructure(fadeList);
      toAdd.SetFade(fadeIn, forceFade, recycle, timeOverride);
      m_CurrentFades.Add(toAdd);
    }
    #endregion
  }
}
