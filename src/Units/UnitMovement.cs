/*
 * Moves a unit's transform on the battle grid and in cutscenes, running at most one tracked
 * movement coroutine at a time in m_CurrentMove. Most public entry points stop the running move
 * first. Grid-based moves claim the tile through UpdateGridPosition before animating toward
 * Grid.instance.ToWorld of that tile. All animated travel goes through MoveUnit, which
 * interpolates by time scaled by unit.currentSpeed and keeps depth in step through SetZPosition.
 * Static events let other systems watch grid changes, move starts and ends, falls and knock-offs,
 * and combat moves wait until listeners empty a shared blocker list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Echoes.Units
{
    //Handles unit movement outside of basic grid postion updates
    //All movement will be script based once combat is started until the end of combat
    public class UnitMovement : MonoBehaviour
    {
        /// <summary>
        /// Animator parameter names and timings in seconds; _Framerate turns those seconds into
        /// frame counts for Kill and for the duration estimate in CombatMove.
        /// </summary>
        private const string _Run = "Run";
        private const string _FacingUp = "Facing Up";
        private const int _Framerate = 60;
        private const float _StartUpTime = 1 / 12f;
        private const float _EndTime = 0.25f;
        private const float _CliffSlideMultiplier = 1.5f;
        private const float _CliffFallTime = 0.75f;
        private const float _LedgeFallTime = 0.25f;
        /// <summary>
        /// World-space offsets added to where the slide ends: a cliff fall drops ten units and a
        /// ledge fall drops one.
        /// </summary>
        private static Vector2 _CliffFallDistance = new Vector2(0f, -10f);
        private static Vector2 _LedgeFallDistance = new Vector2(0f, -1f);

        public static event System.Action<UnitManager> OnUnitChangeGridPosition;
        public static event System.Action<UnitManager, IntVector2, IntVector2> OnUnitMove;
        public static event System.Action<UnitManager, IntVector2, float, List<object>> OnStartMoveCombat;
        public static event System.Action<UnitManager> OnMoveEnd;
        public static event System.Action<UnitManager> OnLedgeFall;
        public static event System.Action<UnitManager, UnitManager> OnKnockOffCliff;
        public event System.Action OnLastMoveTile;

        /// <summary>
        /// Clears only the grid-change, move and combat-start events, so their handlers do not
        /// carry over into the next combat; OnMoveEnd, OnLedgeFall and OnKnockOffCliff keep their
        /// subscribers.
        /// </summary>
        public static void ResetCombat()
        {
            OnUnitChangeGridPosition = null;
            OnUnitMove = null;
            OnStartMoveCombat = null;
        }

        /// <summary>
        /// Non-null while a tracked move coroutine runs; each coroutine sets it back to null itself
        /// when it finishes, and the moving property depends on that.
        /// </summary>
        private Coroutine m_CurrentMove;
        private UnitManager m_Unit;
        private bool m_Falling;
        /// <summary>
        /// Holds the sprite's own sorting layer while the unit draws on the falling layer, and is
        /// null otherwise, which is how ResetMovement knows whether to restore it.
        /// </summary>
        private string m_SortingLayer;

        [SerializeField]
        private int m_FramesPerTile = 14;
        [SerializeField]
        private int m_WalkFramesPerTile = 21;
        /// <summary>
        /// Value held before any grid update and again after ResetMovement.
        /// </summary>
        private IntVector2 m_Position = IntVector2.down;
        private IntVector2 m_Facing = IntVector2.downRight;
        /// <summary>
        /// Looks up the UnitManager component on first use and caches it in m_Unit.
        /// </summary>
        private UnitManager unit => m_Unit = (m_Unit ?? GetComponent<UnitManager>());
        public IntVector2 position { get { return m_Position; } }
        public IntVector2 facing { get { return m_Facing; } }
        public bool moving { get { return m_CurrentMove != null; } }
        public bool falling { get { return m_Falling; } }
        /// <summary>
        /// True only for the two upward diagonals.
        /// </summary>
        public bool facingUp { get { return m_Facing == IntVector2.upLeft || m_Facing == IntVector2.upRight; } }

        /// <summary>
        /// Stores the facing even when the animator is off or the object is inactive, so later
        /// calls see it. The animator's facing-up flag is set when x + y == 1, for example (1,0) or
        /// (0,1). The sprite is mirrored through scale.x = -1 whenever y is 0. Animator.Update(0f)
        /// applies the flag in the same frame instead of on the next animator tick.
        /// </summary>
        public void FaceDirection(IntVector2 v)
        {
            if ((Math.Abs(v.x) + Math.Abs(v.y)) != 1)
                v = v.normalized;
            m_Facing = v;
            if (!unit.animator.enabled || unit.animator.runtimeAnimatorController == null || !gameObject.activeInHierarchy)
                return;
            unit.animator.SetBool(_FacingUp, v.x + v.y == 1);
            unit.animator.Update(0f);
            Vector3 scale = transform.localScale;
            scale.x = (v.y == 0) ? -1 : 1;
            transform.localScale = scale;
            SetZPosition();
        }

        /// <summary>
        /// Depth is derived from the world y through Grid.GetZPosition, so units drawn higher on
        /// screen sort by their height.
        /// </summary>
        public void SetZPosition()
        {
            Vector3 v = transform.position;
            v.z = Grid.GetZPosition(v.y);
            transform.position = v;
        }

        /// <summary>
        /// Returns the component to its unplaced state: it stops the tracked coroutine, clears
        /// facing, falling and OnLastMoveTile subscribers, and restores the sorting layer of every
        /// child sprite if a cliff fall changed it.
        /// </summary>
        public void ResetMovement()
        {
            if (m_CurrentMove != null)
            {
                StopCoroutine(m_CurrentMove);
                m_CurrentMove = null;
            }
            m_Position = IntVector2.down;
            m_Facing = IntVector2.zero;
            m_Falling = false;
            OnLastMoveTile = null;
            // A unit that fell behind a cliff draws on its own sorting layer again.
            if (m_SortingLayer != null)
            {
                foreach (SpriteRenderer s in GetComponentsInChildren<SpriteRenderer>())
                    s.sortingLayerName = m_SortingLayer;
                m_SortingLayer = null;
            }
        }

        /// <summary>
        /// Cutscene move through world-space waypoints in queue order; it does not touch the grid
        /// position.
        /// </summary>
        public void Move(Queue<Vector2> waypoints)
        {
            if (m_CurrentMove != null)
            {
                Stop();
            }
            unit.ForceToIdleState();
            m_CurrentMove = StartCoroutine(CutsceneWaypointMove(waypoints));
        }

        /// <summary>
        /// Cutscene move to a single world point with no grid update.
        /// </summary>
        public void Move(Vector2 v)
        {
            if (m_CurrentMove != null)
            {
                Stop();
            }
            unit.ForceToIdleState();
            m_CurrentMove = StartCoroutine(CutsceneMove(v));
        }

        /// <summary>
        /// Grid move without pathfinding: OnUnitMove receives the old position before
        /// UpdateGridPosition overwrites it, and the animation is then delegated to the world-space
        /// overload. It does nothing outside combat.
        /// </summary>
        public void Move(IntVector2 v)
        {
            if (m_CurrentMove != null)
            {
                Stop();
            }
            if (CombatManager.instance == null)
                return;

            if (OnUnitMove != null)
                OnUnitMove(unit, m_Position, v);

            UpdateGridPosition(v);
            FaceDirection(m_Facing);
            Move(Grid.instance.ToWorld(v));
        }

        /// <summary>
        /// Idle is blocked here and only unblocked inside CombatMove after listeners clear their
        /// blockers, so the unit cannot drop into idle while waiting.
        /// </summary>
        public void Move(PathInfo path)
        {
            if (m_CurrentMove != null)
            {
                Stop();
            }
            unit.ForceToIdleState();
            unit.idleAnimation.BlockIdle(this);
            m_CurrentMove = StartCoroutine(CombatMove(path));
        }

        /// <summary>
        /// StopAllCoroutines also ends the nested MoveUnit and HoldForAnimationTime coroutines
        /// started on this component. Run state, movement audio and OnMoveEnd are handled even when
        /// no move was running.
        /// </summary>
        public void Stop()
        {
            if (m_CurrentMove != null)
            {
                StopAllCoroutines();
                m_CurrentMove = null;
            }
            unit.animator.SetBool(_Run, false);
            unit.unitAudio.EndMovementAudio();
            if (OnMoveEnd != null)
                OnMoveEnd(unit);
        }

        /// <summary>
        /// Teleports to a world point with no animation.
        /// </summary>
        public void Jump(Vector2 v)
        {
            if (m_CurrentMove != null)
            {
                Stop();
            }
            transform.position = v;
            SetZPosition();
        }

        /// <summary>
        /// Teleports to a tile after claiming it in the grid, and logs an error instead of moving
        /// when there is no combat manager.
        /// </summary>
        public void Jump(IntVector2 v)
        {
            if (CombatManager.instance == null)
            {
                Debug.LogError("failed to move. No manager");
                return;
            }

            if (m_CurrentMove != null)
            {
                Stop();
            }
            UpdateGridPosition(v);
            FaceDirection(m_Facing);
            Jump(Grid.instance.ToWorld(v));
        }

        /// <summary>
        /// Only accepts a different tile at distance 1 or less. The grid is claimed before the
        /// running move is stopped, so an invalid target leaves the current move untouched.
        /// </summary>
        public void Slide(IntVector2 v)
        {
            if (v == position || v.Distance(position) > 1 || CombatManager.instance == null || !UpdateGridPosition(v))
                return;
            if (m_CurrentMove != null)
            {
                Stop();
            }
            m_CurrentMove = StartCoroutine(SlideUnit(Grid.instance.ToWorld(v)));
        }

        /// <summary>
        /// Plays a bump toward an adjacent tile without changing the grid position. It goes a
        /// quarter of the way there, so from world (0,0) toward (2,1) it reaches (0.5,0.25), then
        /// returns.
        /// </summary>
        public void HalfSlide(IntVector2 v)
        {
            if (m_CurrentMove != null)
            {
                Stop();
            }
            if (v == position || v.Distance(position) > 1 || CombatManager.instance == null)
                return;
            m_CurrentMove = StartCoroutine(SlideUnitThenSlideBack((Vector2)transform.position + (Grid.instance.ToWorld(v) - (Vector2)transform.position) / 4));
        }

        /// <summary>
        /// from is captured before UpdateGridPosition overwrites m_Position, because the fall needs
        /// the old tile. The fall coroutine is not stored in m_CurrentMove, so moving stays false
        /// and falling reports only the drop phase.
        /// </summary>
        public void KnockOffCliff(IntVector2 target, UnitManager attacker)
        {
            if (m_CurrentMove != null)
            {
                Stop();
            }
            IntVector2 from = position;
            if (target == position || target.Distance(position) > 1 || 
                CombatManager.instance == null || !UpdateGridPosition(target))
                return;
            if (OnKnockOffCliff != null)
                OnKnockOffCliff(attacker, unit);
            StartCoroutine(SlideUnitOffCliff(target, from));
        }

        /// <summary>
        /// Same checks as KnockOffCliff, and it raises OnKnockOffCliff as well, but the fall ends
        /// on the tile centre with a shader mask.
        /// </summary>
        public void KnockOffLedge(IntVector2 target, UnitManager attacker)
        {
            if (m_CurrentMove != null)
            {
                Stop();
            }
            if (target == position || target.Distance(position) > 1 ||
                CombatManager.instance == null || !UpdateGridPosition(target))
                return;
            if (OnKnockOffCliff != null)
                OnKnockOffCliff(attacker, unit);
            StartCoroutine(SlideUnitOffLedge(target));
        }

        /// <summary>
        /// Duration is distance times frames per tile (walk or run) divided by a fixed constant;
        /// for example 2 units at 14 frames gives 28 / 64.56973 ≈ 0.43 s at speed 1. Time advances
        /// by deltaTime × currentSpeed × speed, so speed 1/5 takes five times as long. Vector2.Lerp
        /// clamps t, so the last step lands exactly on the target.
        /// </summary>
        private IEnumerator MoveUnit(Vector2 target, float speed = 1)
        {
            Vector2 origin = transform.position;
            float baseTime = Vector2.Distance(target, transform.position) * (unit.walking ? m_WalkFramesPerTile : m_FramesPerTile) / 64.56973f;
            float currentTime = 0;
            while (currentTime <= baseTime)
            {
                if (!unit.animator.enabled)
                {
                    yield return null;
                }
                currentTime += Time.deltaTime * unit.currentSpeed * speed;
                transform.position = Vector2.Lerp(origin, target, currentTime / baseTime);
                SetZPosition();
                yield return null;
            }
        }

        /// <summary>
        /// Before each leg the facing is recomputed from the world offset converted by
        /// Grid.ToIsometric, so turns happen at every waypoint.
        /// </summary>
        private IEnumerator CutsceneWaypointMove(Queue<Vector2> targets)
        {
            if (targets.Count == 0)
                yield break;

            FaceDirection((IntVector2)Grid.ToIsometric(targets.Peek() - (Vector2)transform.position));
            unit.animator.SetBool(_Run, true);
            yield return StartCoroutine(UnitManager.HoldForAnimationTime(unit, _StartUpTime));
            if (unit.walking)
            {
                unit.unitAudio.StartWalkAudio();
            }
            else
            {
                unit.unitAudio.StartRunAudio();
            }
            while (targets.Count > 0)
            {
                FaceDirection((IntVector2)Grid.ToIsometric(targets.Peek() - (Vector2)transform.position));
                yield return StartCoroutine(MoveUnit(targets.Dequeue()));
            }
            unit.animator.SetBool(_Run, false);
            yield return StartCoroutine(UnitManager.HoldForAnimationTime(unit, _StartUpTime));

            if (OnMoveEnd != null)
                OnMoveEnd(unit);

            m_CurrentMove = null;
            unit.unitAudio.EndMovementAudio();
        }

        /// <summary>
        /// Run-up and wind-down both wait _StartUpTime through HoldForAnimationTime, around a
        /// single MoveUnit leg.
        /// </summary>
        private IEnumerator CutsceneMove(Vector2 target)
        {
            FaceDirection((IntVector2)Grid.ToIsometric(target - (Vector2)transform.position));
            unit.animator.SetBool(_Run, true);
            yield return StartCoroutine(UnitManager.HoldForAnimationTime(unit, _StartUpTime));
            if (unit.walking)
            {
                unit.unitAudio.StartWalkAudio();
            }
            else
            {
                unit.unitAudio.StartRunAudio();
            }
            yield return StartCoroutine(MoveUnit(target));
            unit.animator.SetBool(_Run, false);
            yield return StartCoroutine(UnitManager.HoldForAnimationTime(unit, _StartUpTime));

            if (OnMoveEnd != null)
                OnMoveEnd(unit);

            m_CurrentMove = null;
            unit.unitAudio.EndMovementAudio();
        }

        //move to a point using pathfinding, stopping when you run out of movement
        private IEnumerator CombatMove(PathInfo target)
        {
            Stack<PathInfo> path = new Stack<PathInfo>();
            path.Push(target);

            while ((IntVector2)path.Peek().parent != null && (IntVector2)path.Peek().parent != position)
                path.Push(path.Peek().parent);

            FaceDirection((IntVector2)path.Peek() - position);
            List<object> blockers = new List<object>();
            if (OnStartMoveCombat != null)
                OnStartMoveCombat(unit, target, (float)(path.Count + 1) * m_FramesPerTile / (_Framerate * unit.currentSpeed), blockers);
            while (blockers.Count > 0)
            {
                yield return null;
            }

            if (OnUnitMove != null)
                OnUnitMove(unit, m_Position, target);

            unit.idleAnimation.UnblockIdle(this);
            unit.animator.SetBool(_Run, true);
            yield return StartCoroutine(UnitManager.HoldForAnimationTime(unit, _StartUpTime));
            if (unit.walking)
            {
                unit.unitAudio.StartWalkAudio();
            }
            else
            {
                unit.unitAudio.StartRunAudio();
            }
            while (path.Count > 0 && unit.currentSpeed != 0)
            {
                // Raised just before the final tile, once per combat move.
                if (path.Count == 1 && OnLastMoveTile != null)
                    OnLastMoveTile();
                FaceDirection((IntVector2)path.Peek() - position);

                if (Grid.instance.IsInGrid(position))
                {
                    //Check if you denied any tiles
                    List<UnitManager> adj = Grid.instance.AdjacentUnits(position);
                    // Every adjacent unit of another faction that can deny is asked to deny this
                    // unit's departure, and the move waits while any denial is in progress.
                    for (int i = 0; i < adj.Count; i++)
                    {
                        if (adj[i].faction != unit.faction && adj[i].combat.isAbleToDeny)
                            adj[i].combat.DenyTile(unit);
                    }
                }
                while (CombatEventManager.denialInProgress)
                    yield return null;


                // Each tile is claimed before it is animated; a refused claim ends the loop early
                // but still runs the wind-down and end event below.
                if (!UpdateGridPosition(path.Peek()))
                {
                    Debug.LogError("Failed to update grid position");
                    break;
                }
                yield return StartCoroutine(MoveUnit(Grid.instance.ToWorld(path.Pop())));
                // One movement point is spent per tile entered, after the animation reaches it.
                unit.turn.RemoveMovement(1);
                if (unit.freezeFlag)
                    unit.TryFreeze();
            }

            unit.animator.SetBool(_Run, false);
            yield return StartCoroutine(UnitManager.HoldForAnimationTime(unit, _StartUpTime));
            unit.unitAudio.EndMovementAudio();

            if (OnMoveEnd != null)
                OnMoveEnd(unit);

            m_CurrentMove = null;
        }

        private IEnumerator SlideUnitOffCliff(IntVector2 target, IntVector2 from)
        {
            // Kill gets the slide time plus the full cliff fall in frames up front; a 0.3 s slide
            // gives round((0.75 + 0.3) × 60) = 63.
            float baseTime = Vector2.Distance(Grid.instance.ToWorld(target), transform.position) * m_FramesPerTile / 64.56973f;
            int baseFrames = Mathf.RoundToInt((_CliffFallTime + baseTime) * _Framerate);
            unit.combat.Kill(baseFrames, true);
            if (OnLedgeFall != null)
                OnLedgeFall(m_Unit);
            // The slide goes 1.5 times the offset to the target tile, so the unit overshoots the
            // tile centre before dropping.
            Vector2 slideTarget = (Vector2)transform.position + _CliffSlideMultiplier * (Grid.instance.ToWorld(target) - (Vector2)transform.position);
            yield return StartCoroutine(MoveUnit(slideTarget));
            // Only when the target lies farther out than the old position is the unit moved to the
            // falling sorting layer. The old position comes from KnockOffCliff, because m_Position
            // already equals target there.
            if (target.magnitude > from.magnitude)
            {
                m_SortingLayer = unit.sprite.sortingLayerName;
                unit.sprite.sortingLayerName = "Falling Units";
                SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
                for (int i = 0; i < sprites.Length; i++)
                {
                    sprites[i].sortingLayerName = "Falling Units";
                }
            }
            m_CurrentMove = null;
            m_Falling = true;
            Vector2 origin = transform.position;
            Vector2 fallTarget = origin + _CliffFallDistance;
            float currentTime = 0;
            Color startColor = unit.sprite.color;
            Color endColor = startColor;
            endColor.a = 0;
            // The drop eases in as t² while alpha fades linearly, both over _CliffFallTime of
            // speed-scaled time.
            while (currentTime <= _CliffFallTime)
            {
                if (!unit.animator.enabled)
                {
                    yield return null;
                }
                currentTime += Time.deltaTime * unit.currentSpeed;
                transform.position = Vector2.Lerp(origin, fallTarget, Mathf.Pow(currentTime / _CliffFallTime, 2));
                unit.sprite.color = Color.Lerp(startColor, endColor, currentTime / _CliffFallTime);
                SetZPosition();
                yield return null;
            }
            m_Falling = false;
        }

        private IEnumerator SlideUnitOffLedge(IntVector2 target)
        {
            // Frame count for Kill uses the cliff fall time even though the drop below lasts
            // _LedgeFallTime.
            float baseTime = Vector2.Distance(Grid.instance.ToWorld(target), transform.position) * m_FramesPerTile / 64.56973f;
            int baseFrames = Mathf.RoundToInt((_CliffFallTime + baseTime) * _Framerate);
            unit.combat.Kill(baseFrames, true);
            if (OnLedgeFall != null)
                OnLedgeFall(m_Unit);
            Vector2 slideTarget = Grid.instance.ToWorld(target);
            yield return StartCoroutine(MoveUnit(slideTarget));
            // Passes the material a world point half a grid step down from the target tile, with z
            // set to 1, as _FallMaskPosition after the slide ends on the tile centre.
            Vector4 fallMaskPosition = Grid.instance.ToWorld(target) + Grid.ToOrthographic(IntVector2.down) / 2;
            fallMaskPosition.z = 1;
            GetComponent<SpriteRenderer>().material.SetVector("_FallMaskPosition", fallMaskPosition);
            m_CurrentMove = null;
            m_Falling = true;
            Vector2 origin = transform.position;
            Vector2 fallTarget = origin + _LedgeFallDistance;
            float currentTime = 0;
            Color startColor = unit.sprite.color;
            Color endColor = startColor;
            endColor.a = 0;
            while (currentTime <= _LedgeFallTime)
            {
                if (!unit.animator.enabled)
                {
                    yield return null;
                }
                currentTime += Time.deltaTime * unit.currentSpeed;
                transform.position = Vector2.Lerp(origin, fallTarget, Mathf.Pow(currentTime / _LedgeFallTime, 2));
                unit.sprite.color = Color.Lerp(startColor, endColor, currentTime / _LedgeFallTime);
                SetZPosition();
                yield return null;
            }
            m_Falling = false;
        }

        /// <summary>
        /// Plain one-tile slide whose only job after MoveUnit is clearing the tracked move.
        /// </summary>
        private IEnumerator SlideUnit(Vector2 target)
        {
            yield return StartCoroutine(MoveUnit(target));
            m_CurrentMove = null;
        }

        //Slide the unit to the target then back
        private IEnumerator SlideUnitThenSlideBack(Vector2 target)
        {
            // Returns to the point it started from, not the tile centre, after a one-second pause
            // in speed-scaled time and at one fifth of the normal speed.
            Vector2 startPoint = transform.position;
            yield return StartCoroutine(MoveUnit(target));
            float currentTime = 0;
            float waitTime = 1;
            while (currentTime < waitTime)
            {
                currentTime += Time.deltaTime * unit.currentSpeed;
                yield return null;
            }
            yield return StartCoroutine(MoveUnit(startPoint, 1 / 5f));
            m_CurrentMove = null;
        }

        /// <summary>
        /// Grid.CanMoveUnit gates the change; on refusal or outside combat it returns false and
        /// neither the grid, m_Position nor the event is touched.
        /// </summary>
        private bool UpdateGridPosition(IntVector2 v)
        {
            if (CombatManager.instance == null || !Grid.instance.CanMoveUnit(unit, v))
                return false;
            Grid.instance.MoveUnit(unit, v);
            m_Position = v;
            if (OnUnitChangeGridPosition != null)
                OnUnitChangeGridPosition(unit);
            return true;
        }

        /// <summary>
        /// Runs after this frame's coroutine steps and rounds x and y to two decimals, e.g. 1.23456
        /// becomes 1.23, leaving z as SetZPosition set it.
        /// </summary>
        void LateUpdate()
        {
            Vector3 v = transform.position;
            v.x = (float)System.Math.Round(v.x, 2);
            v.y = (float)System.Math.Round(v.y, 2);
            transform.position = v;
        }
    }
}
