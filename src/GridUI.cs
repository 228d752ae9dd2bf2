/*
 * Draws the tactical grid overlay: move, attack, path, focus, flanking, stealth and special-tile
 * sprites on a pool of UI tiles that mirrors Grid's cells, plus faded borders built by
 * BorderBuilder. A player-facing call such as ShowMoves or ShowAttacks fills the m_Moves and
 * m_Attacks PathInfo arrays. LightPath and FocusUnits then read those arrays to trace a route or
 * mark targets. Each layer uses its own GridPriority so it can be removed without touching the
 * others. m_LitUnit acts as a lock: while one unit's overlay is lit, calls for any other unit are
 * ignored until HideMoves releases it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Echoes.Units.Abilities;
using Echoes.AudioTools;
using Echoes.Units;

namespace Echoes
{
    /// <summary>
    /// Singleton-style overlay component; it builds its tiles only after Grid reports it is set up,
    /// and rebuilds them whenever Grid is set up again.
    /// </summary>
    public class GridUI : MonoBehaviour
    {

        /// <summary>
        /// Raised twice per AddFlankingTiles call, first with the newly added attacking flankers
        /// and then with the newly added defending flankers.
        /// </summary>
        public event Action<List<UnitManager>> OnFlank;
        /// <summary>
        /// Raised by ClearFlankingTiles with every flanker shown since the last clear, before that
        /// list is emptied.
        /// </summary>
        public event Action<List<UnitManager>> OnEndFlank;
        /// <summary>
        /// Subscribers fill the supplied list with units that defend the target when attacked from
        /// the given projected position; with no subscriber the defender list stays empty.
        /// </summary>
        public event Action<IntVector2, UnitManager, List<UnitManager>> GetDefensiveFlankers;

        private static GridUI _Instance = null;
        /// <summary>
        /// Lazily located with FindObjectOfType on first access and cached; OnDestroy clears the
        /// cache so the next access searches the scene again.
        /// </summary>
        public static GridUI instance
        {
            get
            {
                return _Instance ?? (_Instance = FindObjectOfType<GridUI>());
            }
        }

        /// <summary>
        /// Directional sprite sets indexed by offset: 0 for x = +1, 3 for x = -1, 2 for y = +1 and
        /// 1 for the remaining vertical case.
        /// </summary>
        [SerializeField] private Sprite[] m_PathHeads = new Sprite[4];
        [SerializeField] private Sprite[] m_FlankingSprites = new Sprite[4];
        [SerializeField] private Sprite[] m_EnemyFlankingSprites = new Sprite[4];
        [SerializeField] private Sprite[] m_AmbushSprites = new Sprite[4];
        [SerializeField] private UITileManager m_TilePrefab;
        [SerializeField] private Sprite m_MoveSprite;
        [SerializeField] private Sprite m_AttackSprite;
        [SerializeField] private Sprite m_FocusSprite;
        [SerializeField] private Sprite m_DenialSprite;
        [SerializeField] private Sprite m_DenialPathSprite;
        [SerializeField] private Sprite m_PlayerPathSprite;
        [SerializeField] private RectTransform m_GridParent;
        [SerializeField] private RectTransform m_FlankingParent;
        [SerializeField] private RectTransform m_FlankingTextParent;
        [SerializeField] private RectTransform m_ExternalTilesParent;
        [SerializeField] private RectTransform m_PlayerEdgeParent;
        [SerializeField] private RectTransform m_EnemyEdgeParent;
        [SerializeField] private RectTransform m_PlayerPathParent;
        [SerializeField] private Color m_PlayerMoveColor = Color.white;
        [SerializeField] private Color m_PlayerAttackColor = Color.red;
        [SerializeField] private Color m_PlayerFocusColor = Color.red;
        [SerializeField] private Color m_PlayerPathColor = Color.white;
        [SerializeField] private Text m_FlankingTextPrefab;
        [SerializeField] private AudioSource2D m_PathingSound;

        /// <summary>
        /// Special tiles currently registered, kept so RemoveSpecialTile only clears sprites for
        /// tiles that were actually added.
        /// </summary>
        private List<ISpecialTile> m_SpecialTiles = new List<ISpecialTile>();
        /// <summary>
        /// Cell at the end of the currently lit path; LightPath compares against it so hovering the
        /// same cell again does not redraw or replay the sound.
        /// </summary>
        private IntVector2 m_LitPathHead = IntVector2.down;
        /// <summary>
        /// Cells given an ObservedMove sprite, so HideObservedMoves can remove exactly those
        /// without scanning the whole grid.
        /// </summary>
        private List<IntVector2> m_AllObservedTiles = new List<IntVector2>();
        /// <summary>
        /// Cells given a Move-priority sprite by any Show method; HideMoves walks this list to undo
        /// them.
        /// </summary>
        private List<IntVector2> m_AllMoveTiles = new List<IntVector2>();
        private List<IntVector2> m_LitPathTiles = new List<IntVector2>();
        private List<IntVector2> m_FocusTiles = new List<IntVector2>();
        private List<IntVector2> m_FlankingTiles = new List<IntVector2>();
        /// <summary>
        /// Units already shown as flankers since the last clear; AddFlankingTiles skips them so
        /// several targets sharing a flanker mark it only once.
        /// </summary>
        private List<UnitManager> m_Flankers = new List<UnitManager>();
        /// <summary>
        /// Border image sets returned by BorderBuilder; each is faded out before being replaced by
        /// a newly built one.
        /// </summary>
        private List<Image> m_PlayerMoveEdge = new List<Image>();
        private List<Image> m_PlayerAttackEdge = new List<Image>();
        private List<Image> m_ObservedMoveEdge = new List<Image>();
        private List<Image> m_ObservedAttackEdge = new List<Image>();
        private List<Image> m_PlayerFocusEdge = new List<Image>();
        private List<Image> m_PlayerPathEdge = new List<Image>();
        private List<Text> m_FlankingTextObjects = new List<Text>();

        /// <summary>
        /// Per-cell best route for the lit unit, or Grid.s_NullPath where the cell is unreachable;
        /// sized to Grid.dimensions by BuildGrid and reallocated by the Show methods.
        /// </summary>
        private PathInfo[,] m_Moves;
        /// <summary>
        /// Per-cell attack entry whose parent is the move cell the attack is made from, as
        /// LightPath and AddFlankingTiles rely on.
        /// </summary>
        private PathInfo[,] m_Attacks;
        /// <summary>
        /// Arrays for a unit that is only being hovered, kept apart from m_Moves and m_Attacks so
        /// observing never disturbs the lit unit's data.
        /// </summary>
        private PathInfo[,] m_ObservedMoves;
        private PathInfo[,] m_ObservedAttacks;
        /// <summary>
        /// One UI tile per grid cell, indexed [x, y] like the PathInfo arrays.
        /// </summary>
        private UITileManager[,] m_GridTiles;
        /// <summary>
        /// Unit whose overlay is currently shown; non-null blocks ObserveUnit and any Show call for
        /// a different unit.
        /// </summary>
        private UnitManager m_LitUnit;

        /// <summary>
        /// True once BuildGrid has allocated m_Moves, which is also how Setup tells a first build
        /// from a rebuild.
        /// </summary>
        private bool isSetup { get { return m_Moves != null; } }
        
        public IntVector2 litPathTarget { get { return m_LitPathHead; } }
        public RectTransform externalTilesParent { get { return m_ExternalTilesParent; } }

        /// <summary>
        /// Builds immediately if Grid finished first, and subscribes so later grid setups rebuild
        /// too; either order of Awake between the two objects works.
        /// </summary>
        void Awake()
        {
            if (Grid.instance.isSetup)
                Setup();
            Grid.instance.OnGridSetup += Setup;
            CombatManager.instance.OnResetCombat += Reset;
        }

        void OnDestroy()
        {
            _Instance = null;
        }

        /// <summary>
        /// Previews a hovered unit's reach without taking the m_LitUnit lock.
        /// </summary>
        public void ObserveUnit(UnitManager unit)
        {
            // While any unit is lit, the hover preview is suppressed entirely, leaving the
            // previous preview in place.
            if (m_LitUnit != null)
                return;
            HideObservedMoves();
            // Earlier preview has already been hidden here, so an early return still leaves
            // nothing stale on the grid.
            if (unit == null || Deployment.inDeployment || CombatEventManager.combatInProgress
                || unit == CombatManager.instance.activeUnit
                || (CombatManager.instance.activeUnit && !CombatManager.instance.activeUnit.idle))
                return;
            // Fresh arrays each time so a previous observation cannot leak cells into this one.
            m_ObservedMoves = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            m_ObservedAttacks = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];

            Grid.instance.FindPathsAndAttacks(unit, m_ObservedMoves, m_ObservedAttacks);
            // Only cells with an observed attack entry are marked; among those a reachable move
            // cell gets the move sprite and the rest get the attack sprite.
            for (int i = 0; i < m_ObservedAttacks.GetLength(0); i++)
                for (int j = 0; j < m_ObservedAttacks.GetLength(1); j++)
                    if (m_ObservedAttacks[i, j] != Grid.s_NullPath)
                    {
                        m_GridTiles[i, j].AddSprite(
                            m_ObservedMoves[i, j] != Grid.s_NullPath ? m_MoveSprite : m_AttackSprite,
                            UITileManager.GridPriority.ObservedMove);
                        m_AllObservedTiles.Add(m_ObservedAttacks[i, j]);
                    }
            // Old border is faded out before the reference is overwritten, otherwise it would stay
            // on screen with nothing left to fade it later.
            if (m_ObservedMoveEdge.Count > 0)
                BorderBuilder.instance.Fade(m_ObservedMoveEdge, false, true);
            // Move border is built from moves with attacks passed as the second set, while the
            // attack border below gets only the attack array.
            m_ObservedMoveEdge = BorderBuilder.instance.BuildBorder(m_ObservedMoves, m_ObservedAttacks, m_PlayerMoveColor
                , m_PlayerEdgeParent);
            BorderBuilder.instance.Fade(m_ObservedMoveEdge, true, false, true);
            if (m_ObservedAttackEdge.Count > 0)
                BorderBuilder.instance.Fade(m_ObservedAttackEdge, false, true);
            m_ObservedAttackEdge = BorderBuilder.instance.BuildBorder(m_ObservedAttacks, null, m_PlayerAttackColor, m_EnemyEdgeParent);
            BorderBuilder.instance.Fade(m_ObservedAttackEdge, true, false, true);
        }

        /// <summary>
        /// Undoes only the ObservedMove layer and the observed borders; the lit unit's sprites at
        /// other priorities stay untouched.
        /// </summary>
        public void HideObservedMoves()
        {
            for (int i = 0; i < m_AllObservedTiles.Count; i++)
                m_GridTiles[m_AllObservedTiles[i].x, m_AllObservedTiles[i].y].RemoveAtPriority(
                    UITileManager.GridPriority.ObservedMove);
            m_AllObservedTiles.Clear();

            BorderBuilder.instance.Fade(m_ObservedMoveEdge, false, true);
            BorderBuilder.instance.Fade(m_ObservedAttackEdge, false, true);
        }

        /// <summary>
        /// Fades only the player move and attack borders; path and focus borders are handled by
        /// ClearLitPath and UnfocusUnit.
        /// </summary>
        void FadeAllBorders()
        {
            BorderBuilder.instance.Fade(m_PlayerMoveEdge, false, true);
            BorderBuilder.instance.Fade(m_PlayerAttackEdge, false, true);
        }
        
        /// <summary>
        /// Fills m_Moves and, when canAttack is set, m_Attacks for the unit, then draws sprites and
        /// borders. With multipleMove the previous moves are kept and new reach is added from
        /// startPosition; otherwise every cell is reset to Grid.s_NullPath first. A movement of -1
        /// means the unit's remaining turn movement, clamped to at least 0.
        /// </summary>
        public void ShowMoves(UnitManager unit, bool canAttack, PathInfo startPosition = null
            , int movement = -1, bool multipleMove = false)
        {
            // Refuses while another unit holds the lock; calling again for the same unit is
            // allowed.
            if (m_LitUnit != null && m_LitUnit != unit)
                return;
            // When startPosition equals Grid.s_NullPath, the search starts from the unit's current
            // cell with no parent.
            if (startPosition == Grid.s_NullPath)
            {
                startPosition = new PathInfo(unit.movement.position);
            }
            if (movement == -1)
                movement = Mathf.Max(unit.turn.movement, 0);
            if (!multipleMove)
            {
                HideObservedMoves();
                for (int i = 0; i < Grid.instance.dimensions.x; i++)
                    for (int j = 0; j < Grid.instance.dimensions.y; j++)
                    {
                        m_Moves[i, j] = Grid.s_NullPath;
                        m_Attacks[i, j] = Grid.s_NullPath;
                    }
            }
            else
                FadeAllBorders();

            // Takes the lock before the search, so the unit is lit even if nothing is reachable.
            m_LitUnit = unit;
            // Make sure the start position is in the move tiles to avoid moving away from the first position.
            for (PathInfo current = startPosition.parent; current != Grid.s_NullPath; current = current.parent)
                m_Moves[current.x, current.y] = current;

            // Grid.FindPaths is given the array already holding the start position's ancestors,
            // which it then extends from startPosition within the movement budget.
            Grid.instance.FindPaths(unit, movement, startPosition, m_Moves);

            // Scratch array reused for the range search from every reachable cell.
            PathInfo[,] tempPaths = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            if (canAttack) // Find attacks from my moves.
            {
                for (int i = 0; i < m_Moves.GetLength(0); i++)
                    for (int j = 0; j < m_Moves.GetLength(1); j++)
                        if (m_Moves[i, j] != Grid.s_NullPath)
                        {
                            // Clear temp paths
                            for (int x = 0; x < tempPaths.GetLength(0); x++)
                                for (int y = 0; y < tempPaths.GetLength(1); y++)
                                    tempPaths[x, y] = Grid.s_NullPath;

                            // Range search from this move cell with no unit and attackRange as its
                            // budget.
                            Grid.instance.FindPaths(null, unit.stats.attackRange, m_Moves[i, j], tempPaths);
                            for (int x = 0; x < tempPaths.GetLength(0); x++)
                                for (int y = 0; y < tempPaths.GetLength(1); y++)
                                {
                                    // A reached cell counts as an attack only if it is not itself
                                    // a move cell and holds a unit whose transform parent differs
                                    // from the attacker's.
                                    if (tempPaths[x, y] != Grid.s_NullPath && m_Moves[x, y] == Grid.s_NullPath
                                        && Grid.instance.GetUnit(tempPaths[x, y]) && Grid.instance.GetUnit(tempPaths[x, y])
                                        .transform.parent != unit.transform.parent)
                                    {
                                        // Links the attack cell to the move cell it is attacked
                                        // from, so its parent is the standing position.
                                        tempPaths[x, y].TrySetParent(m_Moves[i, j]);
                                        // Keeps the cheapest origin: if a target is reachable from
                                        // two move cells giving weighted lengths 5 and 3, the
                                        // entry with 3 wins.
                                        if (m_Attacks[x, y] == Grid.s_NullPath
                                            || m_Attacks[x, y].weightedLengthIncludingSelf > tempPaths[x, y].weightedLengthIncludingSelf)
                                            m_Attacks[x, y] = tempPaths[x, y];
                                    }
                                }
                        }
            }
            // Sprites are drawn only after the attack search so every reachable cell gets exactly
            // one Move-priority sprite, denial or plain.
            for (int i = 0; i < m_Moves.GetLength(0); i++)
                for (int j = 0; j < m_Moves.GetLength(1); j++)
                    if (m_Moves[i, j] != Grid.s_NullPath)
                    {
                        // Check denial
                        if (Grid.instance.CheckDenial(unit, m_Moves[i, j]))
                            m_GridTiles[i, j].AddSprite(m_DenialSprite, UITileManager.GridPriority.Move);
                        else
                            m_GridTiles[i, j].AddSprite(m_MoveSprite, UITileManager.GridPriority.Move);
                        m_AllMoveTiles.Add(m_Moves[i, j]);
                    }
            // Attack sprites go only on cells that are not also move cells, so a cell never
            // carries both at Move priority.
            if (canAttack)
                for (int i = 0; i < m_Attacks.GetLength(0); i++)
                    for (int j = 0; j < m_Attacks.GetLength(1); j++)
                        if (m_Attacks[i, j] != Grid.s_NullPath && m_Moves[i, j] == Grid.s_NullPath)
                        {
                            m_GridTiles[i, j].AddSprite(m_AttackSprite, UITileManager.GridPriority.Move);
                            m_AllMoveTiles.Add(m_Attacks[i, j]);
                        }

            if (m_PlayerMoveEdge.Count > 0)
                BorderBuilder.instance.Fade(m_PlayerMoveEdge, false, true);
            m_PlayerMoveEdge = BorderBuilder.instance.BuildBorder(m_Moves, m_Attacks, m_PlayerMoveColor, m_PlayerEdgeParent);
            BorderBuilder.instance.Fade(m_PlayerMoveEdge, true, false, true);
            
            if (m_PlayerAttackEdge.Count > 0)
                BorderBuilder.instance.Fade(m_PlayerAttackEdge, false, true);
            m_PlayerAttackEdge = BorderBuilder.instance.BuildBorder(m_Attacks, null, m_PlayerAttackColor, m_EnemyEdgeParent);
            BorderBuilder.instance.Fade(m_PlayerAttackEdge, true, false, true);
        }

        /// <summary>
        /// Shows only the attack range from the unit's current cell; m_Moves is reallocated empty,
        /// so CheckMove is false everywhere afterwards.
        /// </summary>
        public void ShowAttacks(UnitManager unit)
        {
            if (m_LitUnit != null && m_LitUnit != unit)
                return;
            HideObservedMoves();
            m_LitUnit = unit;
            m_Moves = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            m_Attacks = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            
            // FindRange fills m_Attacks around the unit's position up to attackRange, with the
            // trailing flag passed as true.
            Grid.instance.FindRange(unit.movement.position, unit.stats.attackRange, m_Attacks, true);
            for (int i = 0; i < m_Attacks.GetLength(0); i++)
                for (int j = 0; j < m_Attacks.GetLength(1); j++)
                    if (m_Attacks[i, j] != Grid.s_NullPath)
                    {
                        m_GridTiles[i, j].AddSprite(m_AttackSprite, UITileManager.GridPriority.Move);
                        m_AllMoveTiles.Add(m_Attacks[i, j]);
                    }

            if (m_PlayerAttackEdge.Count > 0)
                BorderBuilder.instance.Fade(m_PlayerAttackEdge, false, true);
            m_PlayerAttackEdge = BorderBuilder.instance.BuildBorder(m_Attacks, null, m_PlayerAttackColor, m_EnemyEdgeParent);
            BorderBuilder.instance.Fade(m_PlayerAttackEdge, true, false, true);
        }

        /// <summary>
        /// Shows the cells a special attack allows from the unit's current position, defaulting to
        /// the unit's current special attack.
        /// </summary>
        public void ShowSpecialAttacks(UnitManager unit, ISpecialAttack attack = null)
        {
            if (m_LitUnit != null && m_LitUnit != unit)
                return;
            // If neither an argument nor the unit supplies an attack, nothing changes and the lock
            // is not taken.
            if (attack == null)
                attack = unit.currentSpecialAttack;
            if (attack == null)
                return;
            HideObservedMoves();
            m_LitUnit = unit;
            m_Moves = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            m_Attacks = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];

            // Each listed cell gets a parentless PathInfo, so LightPath on one of these cells
            // traces from m_Moves at that same cell.
            List<IntVector2> tiles = attack.GetValidAttacks(unit.movement.position);
            for (int i = 0; i < tiles.Count; i++)
            {
                m_Attacks[tiles[i].x, tiles[i].y] = new PathInfo(tiles[i]);
                m_GridTiles[tiles[i].x, tiles[i].y].AddSprite(m_AttackSprite, UITileManager.GridPriority.Move);
                m_AllMoveTiles.Add(tiles[i]);
            }
            
            if (m_PlayerAttackEdge.Count > 0)
                BorderBuilder.instance.Fade(m_PlayerAttackEdge, false, true);
            m_PlayerAttackEdge = BorderBuilder.instance.BuildBorder(m_Attacks, null, m_PlayerAttackColor, m_EnemyEdgeParent);
            BorderBuilder.instance.Fade(m_PlayerAttackEdge, true, false, true);
        }

        /// <summary>
        /// Draws only a border around a rectangle, for example xMin 2, yMin 3, width 2, height 1
        /// marks cells (2,3) and (3,3), after hiding the current moves.
        /// </summary>
        public void ShowAttackArea(int xMin, int yMin, int width, int height)
        {
            HideMoves();
            bool[,] area = new bool[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            // Cells failing IsInGrid are left false, so the border follows only the playable part
            // of the rectangle.
            for (int x = xMin; x < xMin + width; x++)
                for (int y = yMin; y < yMin + height; y++)
                    if (Grid.instance.IsInGrid(x, y))
                        area[x, y] = true;

            if (m_PlayerAttackEdge.Count > 0)
                BorderBuilder.instance.Fade(m_PlayerAttackEdge, false, true);
            m_PlayerAttackEdge = BorderBuilder.instance.BuildBorder(area, null, m_PlayerAttackColor, m_EnemyEdgeParent, true);
            BorderBuilder.instance.Fade(m_PlayerAttackEdge, true, false, true);
        }

        /// <summary>
        /// Re-plans movement from an intermediate cell v of the current moves, keeping the route to
        /// v, then lights the path to v.
        /// </summary>
        public void ShowSubMoves(UnitManager unit, IntVector2 v)
        {
            if (m_LitUnit != null && m_LitUnit != unit)
                return;
            // HideMoves with this unit releases the lock and clears sprites, but m_Moves still
            // holds the last search for reading v's entry below.
            HideMoves(unit);
            // Cells outside the current moves leave the overlay hidden and do nothing more.
            if (!CheckMove(v))
                return;
            PathInfo currentPosition = m_Moves[v.x, v.y];
            m_Moves = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            m_Attacks = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            // Remaining budget is turn movement minus the route already spent: with 6 movement and
            // v at lengthExcludingSelf 2, the new search gets 4.
            ShowMoves(unit, unit.turn.hasAction, currentPosition,
                unit.turn.movement - (currentPosition == Grid.s_NullPath ? 0 : currentPosition.lengthExcludingSelf), false);
            LightPath(unit, v);
        }

        /// <summary>
        /// Lights the route to target and returns true when something was drawn. A move cell is
        /// traced back through its parents; an attack-only cell holding an enemy gets the focus
        /// sprite and flanking markers, and the route is traced to the cell it is attacked from.
        /// </summary>
        public bool LightPath(UnitManager unit, IntVector2 target)
        {
            // Same head as before, or a cell in neither array, leaves the current path untouched.
            if (target == m_LitPathHead || (!CheckMove(target) && !CheckAttack(target)))
                return false;
            // An attack-only cell with no unit, or with a unit of the attacker's faction, is not a
            // valid target.
            if (CheckAttack(target) && !CheckMove(target))
            {
                if (Grid.instance.GetUnit(target) == null || Grid.instance.GetUnit(target).faction == unit.faction)
                    return false;
            }

            // Old path, its flanking markers and its border are removed only after the target is
            // known to be valid.
            ClearLitPath();
            m_LitPathHead = target;
            if (CheckAttack(target) && !CheckMove(target))
            {
                m_LitPathTiles.Add(target);
                m_GridTiles[target.x, target.y].AddSprite(m_FocusSprite, UITileManager.GridPriority.Path);
                // Flanking is evaluated from the attack entry's parent, the move cell the attack
                // will be made from.
                AddFlankingTiles(unit, Grid.instance.GetUnit(target), m_Attacks[target.x, target.y].parent);
                target = m_Attacks[target.x, target.y].parent;
            }

            // Find the path and light it.
            PathInfo current = m_Moves[target.x, target.y];
            Sprite pathHead = m_PlayerPathSprite;
            bool[,] borderPositions = new bool[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            // Head sprite comes from the last step's direction: a cell at (3,5) with parent (3,4)
            // gives delta (0,1) and m_PathHeads[2]; a start cell with no parent keeps the plain
            // path sprite.
            if (current.parent != Grid.s_NullPath)
            {
                IntVector2 delta = current - current.parent;
                pathHead = delta.x == 0 ? (delta.y == 1 ? m_PathHeads[2] : m_PathHeads[1])
                    : (delta.x == 1 ? m_PathHeads[0] : m_PathHeads[3]);
            }
            m_LitPathTiles.Add(current);
            m_GridTiles[current.x, current.y].AddSprite(pathHead, UITileManager.GridPriority.Path);
            borderPositions[current.x, current.y] = true;
            int k = 0;
            // Cap on the parent walk, so a parent chain that never reaches Grid.s_NullPath ends
            // with an error instead of hanging.
            int maxSteps = 10000;
            for (; current.parent != Grid.s_NullPath && k < maxSteps; k++)
            {
                current = current.parent;
                borderPositions[current.x, current.y] = true;
                m_LitPathTiles.Add(current);
                m_GridTiles[current.x, current.y].AddSprite(
                    !Grid.instance.CheckDenial(unit, current) ? m_PlayerPathSprite : m_DenialPathSprite, UITileManager.GridPriority.Path);
            }
            // Tiles already marked before the cap was hit stay marked, and the sound and border
            // are skipped.
            if (k >= maxSteps)
            {
                Debug.LogError("Looped indefinitely.");
                return false;
            }
            // Restarting a playing sound makes each newly lit path audible from the beginning
            // instead of overlapping.
            if (m_PathingSound.isPlaying)
                m_PathingSound.Restart();
            else
                m_PathingSound.Play();

            if (m_PlayerPathEdge.Count > 0)
                BorderBuilder.instance.Fade(m_PlayerPathEdge, false, true);
            // Border encloses every cell on the route, head included.
            m_PlayerPathEdge = BorderBuilder.instance.BuildBorder(borderPositions, null, m_PlayerPathColor, m_PlayerPathParent);
            BorderBuilder.instance.Fade(m_PlayerPathEdge, true, false, true);
            return true;
        }

        /// <summary>
        /// Releases the lock and clears the Move layer; with a unit argument, it only acts when
        /// that unit is the lit one.
        /// </summary>
        public void HideMoves(UnitManager unitToHide = null)
        {
            if (unitToHide != null && unitToHide != m_LitUnit)
                return;
            m_LitUnit = null;
            // m_Moves and m_Attacks are left as they are, so CheckMove and GetPath still answer
            // from the last search.
            for (int i = 0; i < m_AllMoveTiles.Count; i++)
                m_GridTiles[m_AllMoveTiles[i].x, m_AllMoveTiles[i].y].RemoveAtPriority(UITileManager.GridPriority.Move);
            m_AllMoveTiles.Clear();
            FadeAllBorders();
        }

        /// <summary>
        /// Removes the path sprites, flanking markers and path border added by LightPath.
        /// </summary>
        public void ClearLitPath()
        {
            for (int i = 0; i < m_LitPathTiles.Count; i++)
                m_GridTiles[m_LitPathTiles[i].x, m_LitPathTiles[i].y].RemoveAtPriority(UITileManager.GridPriority.Path);
            // Reset to Grid.s_NullPath rather than the initial IntVector2.down; either way the
            // next LightPath compares the target against it.
            m_LitPathHead = Grid.s_NullPath;
            m_LitPathTiles.Clear();

            ClearFlankingTiles();
            BorderBuilder.instance.Fade(m_PlayerPathEdge, false, true);
        }

        /// <summary>
        /// Marks each target and its flankers as seen from projectedPosition, then hands the lock
        /// to the active unit.
        /// </summary>
        public void FocusUnits(List<UnitManager> targets, IntVector2 projectedPosition)
        {
            // Previous focus and flanking markers are removed first, so calls replace rather than
            // accumulate.
            UnfocusUnit();
            UnitManager unit = CombatManager.instance.activeUnit;
            bool[,] focusEdgePositions = new bool[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            for (int i = 0; i < targets.Count; i++)
            {
                // Focus border marks only the targets' own cells.
                focusEdgePositions[targets[i].movement.position.x, targets[i].movement.position.y] = true;
                m_GridTiles[targets[i].movement.position.x, targets[i].movement.position.y]
                    .AddSprite(m_FocusSprite, UITileManager.GridPriority.Focus);
                m_FocusTiles.Add(targets[i].movement.position);
                AddFlankingTiles(unit, targets[i], projectedPosition);
            }
            // Hiding moves here clears only Move-priority sprites; the Focus and Flanking sprites
            // just added stay visible.
            HideMoves();
            m_LitUnit = unit;

            if (m_PlayerFocusEdge.Count > 0)
                BorderBuilder.instance.Fade(m_PlayerFocusEdge, false, true);
            m_PlayerFocusEdge = BorderBuilder.instance.BuildBorder(focusEdgePositions, null, m_PlayerFocusColor, m_EnemyEdgeParent);
            BorderBuilder.instance.Fade(m_PlayerFocusEdge, true, false, true);
        }

        /// <summary>
        /// Spawns a floating bonus label halfway between a flanker and its target in world space,
        /// tracked for ClearFlankingTiles to destroy.
        /// </summary>
        void ShowFlankingBonus(int bonus, Vector2 position, Vector2 targetPosition)
        {
            Text t = Instantiate(m_FlankingTextPrefab);
            // Non-negative values get an explicit plus: 2 shows "+2", 0 shows "+0", and -1 keeps
            // its own minus as "-1".
            t.text = (bonus >= 0 ? "+" : string.Empty) + bonus;
            t.transform.SetParent(m_FlankingTextParent, true);
            t.transform.position = (position + targetPosition) / 2;
            t.gameObject.SetActive(true);
            m_FlankingTextObjects.Add(t);
        }

        /// <summary>
        /// Removes focus sprites, all flanking markers and labels, and fades the focus border.
        /// </summary>
        public void UnfocusUnit()
        {
            for (int i = 0; i < m_FocusTiles.Count; i++)
                m_GridTiles[m_FocusTiles[i].x, m_FocusTiles[i].y].RemoveAtPriority(UITileManager.GridPriority.Focus);
            m_FocusTiles.Clear();
            ClearFlankingTiles();
            BorderBuilder.instance.Fade(m_PlayerFocusEdge, false, true);
        }
        
        /// <summary>
        /// Marks allied flankers of the attacker against target and defensive flankers reported by
        /// GetDefensiveFlankers, each with a direction sprite, a facing change and a bonus label.
        /// Units already in m_Flankers are skipped, so several calls before a clear never mark one
        /// unit twice.
        /// </summary>
        public void AddFlankingTiles(UnitManager attacker, UnitManager target, IntVector2 projectedPosition)
        {
            List<UnitManager> attackerFlankers = attacker.stats.GetAlliedFlankers(target);
            int i = 0;
            // Removes in place, advancing the index only when nothing was removed, so the element
            // shifted into slot i is checked too.
            while (i < attackerFlankers.Count)
            {
                if (m_Flankers.Contains(attackerFlankers[i]))
                    attackerFlankers.RemoveAt(i);
                else
                    i++;
            }

            for (i = 0; i < attackerFlankers.Count; i++)
            {
                // Normalized offset from target to flanker picks the sprite: a flanker at (4,2)
                // beside a target at (2,2) gives (1,0) and m_FlankingSprites[0].
                IntVector2 relative = (attackerFlankers[i].movement.position - target.movement.position).normalized;
                Sprite s = relative.x == 0 ? (relative.y == 1 ? m_FlankingSprites[2] : m_FlankingSprites[1])
                    : (relative.x == 1 ? m_FlankingSprites[0] : m_FlankingSprites[3]);
                m_GridTiles[attackerFlankers[i].movement.position.x, attackerFlankers[i].movement.position.y]
                    .AddSprite(s, UITileManager.GridPriority.Flanking);
                // Tile is moved under m_FlankingParent while marked; ClearFlankingTiles puts it
                // back under m_GridParent.
                m_GridTiles[attackerFlankers[i].movement.position.x, attackerFlankers[i].movement.position.y]
                    .transform.SetParent(m_FlankingParent, true);
                m_FlankingTiles.Add(attackerFlankers[i].movement.position);
                attackerFlankers[i].movement.FaceDirection(target.movement.position - attackerFlankers[i].movement.position);
                // Attacking flanker labels show the value from attacker.stats.FlankingBonus for
                // that flanker.
                ShowFlankingBonus(attacker.stats.FlankingBonus(attackerFlankers[i]),
                    attackerFlankers[i].transform.position, target.transform.position);
            }
            
            List<UnitManager> defenderFlankers = new List<UnitManager>();
            // The list is only filled by subscribers; projectedPosition is where the attacker will
            // stand, which may differ from its current cell.
            if (GetDefensiveFlankers != null)
                GetDefensiveFlankers(projectedPosition, target, defenderFlankers);

            i = 0;
            while (i < defenderFlankers.Count)
            {
                if (m_Flankers.Contains(defenderFlankers[i]))
                    defenderFlankers.RemoveAt(i);
                else
                    i++;
            }

            for (i = 0; i < defenderFlankers.Count; i++)
            {
                IntVector2 relative = (defenderFlankers[i].movement.position - target.movement.position).normalized;
                Sprite s = relative.x == 0 ? (relative.y == 1 ? m_EnemyFlankingSprites[2] : m_EnemyFlankingSprites[1])
                    : (relative.x == 1 ? m_EnemyFlankingSprites[0] : m_EnemyFlankingSprites[3]);
                m_GridTiles[defenderFlankers[i].movement.position.x, defenderFlankers[i].movement.position.y]
                    .AddSprite(s, UITileManager.GridPriority.Flanking);
                m_GridTiles[defenderFlankers[i].movement.position.x, defenderFlankers[i].movement.position.y]
                    .transform.SetParent(m_FlankingParent, true);
                m_FlankingTiles.Add(defenderFlankers[i].movement.position);
                // Defenders turn in the attacker-minus-target direction, unlike attacking
                // flankers, which turn toward the target.
                defenderFlankers[i].movement.FaceDirection(attacker.movement.position - target.movement.position);
                // Each defensive flanker always shows a fixed -1 label.
                ShowFlankingBonus(-1, defenderFlankers[i].transform.position, target.transform.position);
            }

            // Recorded after both lists are filtered, so defenders are checked against flankers
            // from earlier calls only.
            m_Flankers.AddRange(attackerFlankers);
            m_Flankers.AddRange(defenderFlankers);
            
            if (OnFlank != null)
            {
                OnFlank(attackerFlankers);
                OnFlank(defenderFlankers);
            }
        }

        /// <summary>
        /// Returns flanking tiles to the grid parent, announces the end of flanking and destroys
        /// every bonus label.
        /// </summary>
        void ClearFlankingTiles()
        {
            for (int i = 0; i < m_FlankingTiles.Count; i++)
            {
                m_GridTiles[m_FlankingTiles[i].x, m_FlankingTiles[i].y].RemoveAtPriority(UITileManager.GridPriority.Flanking);
                m_GridTiles[m_FlankingTiles[i].x, m_FlankingTiles[i].y].transform.SetParent(m_GridParent, true);
            }
            // Subscribers receive the list before it is cleared below, so it still holds every
            // flanker shown.
            if (OnEndFlank != null)
                OnEndFlank(m_Flankers);
            m_Flankers.Clear();
            m_FlankingTiles.Clear();
            for (int i = 0; i < m_FlankingTextObjects.Count; i++)
                Destroy(m_FlankingTextObjects[i].gameObject);
            m_FlankingTextObjects.Clear();
        }

        /// <summary>
        /// Runs on CombatManager's reset and clears focus, lit moves and hover previews; the lit
        /// path is not cleared here.
        /// </summary>
        void Reset()
        {
            UnfocusUnit();
            HideMoves();
            HideObservedMoves();
        }

        /// <summary>
        /// Adds an ambush sprite only after the grid is built and Grid accepts the stealth tile, so
        /// a rejected tile leaves nothing drawn.
        /// </summary>
        public void SetStealthTile(DirectionalTile t)
        {
            if (!isSetup || !Grid.instance.AddStealthTile(t.target))
                return;
            // Sprite comes from the reverse of the tile's facing, with the same index rules as the
            // other directional sets.
            IntVector2 opposite = t.reverseFacing;
            Sprite sprite = opposite.x == 0 ? (opposite.y == 1 ? m_AmbushSprites[2] : m_AmbushSprites[1])
                : (opposite.x == 1 ? m_AmbushSprites[0] : m_AmbushSprites[3]);
            m_GridTiles[t.target.x, t.target.y].AddSprite(sprite, UITileManager.GridPriority.Stealth);
        }

        /// <summary>
        /// Adds a tile using the special sprites.
        /// </summary>
        public void AddSpecialTile(ISpecialTile tile)
        {
            // Before BuildGrid has run there are no tiles to draw on, so the tile is not
            // registered at all.
            if (m_GridTiles == null)
            {
                Debug.LogError("Tried to add a special tile at " + tile.position + ", which is not in the grid.");
                return;
            }
            // Registered even without a sprite, so a later RemoveSpecialTile still finds it.
            m_SpecialTiles.Add(tile);
            if (tile.gridSprite == null)
            {
                Debug.LogWarning("No grid sprite?");
                return;
            }
            m_GridTiles[tile.position.x, tile.position.y].AddSprite(tile.gridSprite, UITileManager.GridPriority.SpecialBase);
        }

        public void RemoveSpecialTile(ISpecialTile tile)
        {
            // Removes both the base and lit special layers, and only for tiles that were
            // registered.
            if (m_SpecialTiles.Remove(tile))
            {
                m_GridTiles[tile.position.x, tile.position.y].RemoveAtPriority(UITileManager.GridPriority.SpecialBase);
                m_GridTiles[tile.position.x, tile.position.y].RemoveAtPriority(UITileManager.GridPriority.SpecialLit);
            }
        }

        /// <summary>
        /// Refreshes each tile's in-grid flag after Grid reports a modification, without rebuilding
        /// tiles.
        /// </summary>
        void UpdateGrid()
        {
            for (int i = 0; i < Grid.instance.dimensions.x; i++)
                for (int j = 0; j < Grid.instance.dimensions.y; j++)
                    m_GridTiles[i, j].SetGridStatus(Grid.instance.IsInGrid(i, j));
        }

        /// <summary>
        /// Builds the tile layer; on a rebuild the existing tiles are deactivated and queued for
        /// reuse.
        /// </summary>
        void Setup()
        {
            // When the new grid is smaller, leftover queued tiles stay deactivated; when larger,
            // BuildGrid instantiates the extra ones.
            if (isSetup)
            {
                // Reuse tiles.
                Queue<UITileManager> tilesToReuse = new Queue<UITileManager>();
                for (int i = 0; i < m_GridTiles.GetLength(0); i++)
                    for (int j = 0; j < m_GridTiles.GetLength(1); j++)
                    {
                        tilesToReuse.Enqueue(m_GridTiles[i, j]);
                        m_GridTiles[i, j].gameObject.SetActive(false);
                    }

                BuildGrid(tilesToReuse);
            }
            else
            {
                // Subscribed only on the first build, so UpdateGrid is not added twice by later
                // rebuilds.
                Grid.instance.OnModifyGrid += UpdateGrid;
                BuildGrid(new Queue<UITileManager>());
            }
        }

        /// <summary>
        /// Reallocates the path arrays and tile array to the current grid dimensions, placing each
        /// tile at its cell's world position.
        /// </summary>
        void BuildGrid(Queue<UITileManager> tilesToReuse)
        {
            m_Moves = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            m_Attacks = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            m_GridTiles = new UITileManager[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            for (int i = 0; i < Grid.instance.dimensions.x; i++)
                for (int j = 0; j < Grid.instance.dimensions.y; j++)
                {
                    IntVector2 gridPos = new IntVector2(i, j);
                    Vector3 worldPos = Grid.instance.ToWorld(gridPos);
                    // z of -1 places every tile at the same depth in front of the z of 0 plane.
                    worldPos.z = -1;

                    // Queued tiles are taken first in row order; a new tile is instantiated only
                    // when the queue is empty.
                    UITileManager newTile = tilesToReuse.Count > 0 ? tilesToReuse.Dequeue() : Instantiate(m_TilePrefab);
                    newTile.gameObject.SetActive(true);
                    newTile.transform.position = worldPos;
                    newTile.transform.SetParent(m_GridParent, true);
                    m_GridTiles[i, j] = newTile;
                    newTile.SetGridStatus(Grid.instance.IsInGrid(gridPos));
                }
        }

        /// <summary>
        /// Out-of-bounds cells answer Grid.s_NullPath instead of indexing past the arrays.
        /// </summary>
        public PathInfo GetPath(IntVector2 v) { return Grid.instance.IsInBounds(v) ? m_Moves[v.x, v.y] : Grid.s_NullPath; }
        public PathInfo GetAttack(IntVector2 v) { return Grid.instance.IsInBounds(v) ? m_Attacks[v.x, v.y] : Grid.s_NullPath; }

        /// <summary>
        /// True only for in-bounds cells holding an entry in the current move or attack array.
        /// </summary>
        public bool CheckMove(IntVector2 v) { return Grid.instance.IsInBounds(v) && m_Moves[v.x, v.y] != Grid.s_NullPath; }
        public bool CheckAttack(IntVector2 v) { return Grid.instance.IsInBounds(v) && m_Attacks[v.x, v.y] != Grid.s_NullPath; }

        /// <summary>
        /// Loads attack range data without drawing anything: moves become empty and m_Attacks
        /// covers range from position, defaulting to the unit's cell and attack range.
        /// </summary>
        public void SetCombatBoard(UnitManager unit, IntVector2 position = null, int range = -1)
        {
            if (position == Grid.s_NullPath)
                position = unit.movement.position;
            if (range == -1)
                range = unit.stats.attackRange;
            m_Moves = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            m_Attacks = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            Grid.instance.FindRange(position, range, m_Attacks, true);
        }
    }
}
