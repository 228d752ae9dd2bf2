/*
 * Implements a special attack aimed at a tile within nine spaces. It strikes an enemy on that tile
 * and enemies on its orthogonal neighbours, shown as a rising beam from the unit and a falling
 * beam onto the target. ClickAction enables the component so that Update tracks the hovered tile
 * through CheckTile, filling m_Target and m_AllTargets. A right click cancels; a left click with
 * targets pans back to the unit and starts the attack. Animation events then chain
 * FirePrimaryBeam, TransitionBetweenBeams, FireSecondaryBeam (which deals damage) and EndAttack.
 * AnimateOutOfCombat replays the visuals without dealing damage.
 */
using System.Collections;
using System.Collections.Generic;
using Echoes.AudioTools;
using Echoes.CameraTools;
using Echoes.GameManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes.Units.Abilities
{
    public class MagicMortar : MonoBehaviour, ISpecialAbility, ISpecialAction, ISpecialAttack
    {
        private const string s_HelpKey = "Tahira Special 2";
        private const string _Fire = "Fire";
        private const string s_AltSpec = "Alt Special";
        private const string s_Part1Name = "tahira_spec_vertical_1";
        private const string s_Part2Name = "tahira_spec_vertical_2";
        /// <summary>
        /// Animation frames per second, used by AnimateOutOfCombat to turn frame counts into
        /// seconds.
        /// </summary>
        private const float _Framerate = 24f;

        /// <summary>
        /// Local positions of the beam and pulse objects when the unit faces up (Back) or not
        /// (Front).
        /// </summary>
        private static readonly Vector3 _BeamUpBack = new Vector3(-0.35f, 10.863f, -0.01f);
        private static readonly Vector3 _PulseUpBack = new Vector3(0.028f, -7.648f, -0.02f);
        private static readonly Vector3 _BeamUpFront = new Vector3(0.221f, 10.766f, -0.01f);
        private static readonly Vector3 _PulseUpFront = new Vector3(0.055f, -7.648f, -0.02f);

        /// <summary>
        /// Filled on first access by searching the scene. If none exists, the search repeats on
        /// each access.
        /// </summary>
        private static MagicMortar _Instance = null;
        public static MagicMortar instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = FindObjectOfType<MagicMortar>();
                }

                return _Instance;
            }
        }

        [SerializeField] private Sprite[] m_ButtonSprites;
        [SerializeField] private Animator m_PrimaryBeam;
        [SerializeField] private Animator m_SecondaryBeam;
        [SerializeField] private Transform m_BeamUp;
        [SerializeField] private Transform m_PulseUp;

        /// <summary>
        /// Tile currently aimed at. It is null when nothing is selected and is set only by
        /// CheckTile.
        /// </summary>
        private IntVector2 m_Target;

        private AudioSource2D m_BeamUpSound, m_BeamDownSound;
        
        /// <summary>
        /// Delay before the primary beam fires; Back applies when facing up. The live attack passes
        /// it to AddEvent, and AnimateOutOfCombat divides it by _Framerate.
        /// </summary>
        [SerializeField] private int m_DelayBack = 20;
        [SerializeField] private int m_DelayFront = 20;
        [SerializeField] private int m_PrimaryBeamFrames = 30;
        [SerializeField] private int m_SecondaryBeamFrames = 30;
        [SerializeField] private float m_WaitBeforeSecondary = 1f;
        [SerializeField] private ScreenShakeData[] m_ScreenShake = new ScreenShakeData[0];
        [SerializeField] private Color m_RangeColor = Color.green;

        /// <summary>
        /// These are not serialized, so the same fixed cost and range apply to every instance.
        /// </summary>
        private int m_WillpowerCost = 2;
        private int m_Range = 9;
        private List<UnitManager> m_AllTargets = new List<UnitManager>();
        /// <summary>
        /// Border images from the last BuildBorder call, kept so they can be faded out when
        /// targeting ends.
        /// </summary>
        private List<Image> m_RangeBorder = new List<Image>();
        private UnitManager m_Unit;

        public int willpowerCost
        {
            get
            {
                return m_WillpowerCost;
            }
        }

        public Sprite[] buttonSprites
        {
            get
            {
                return m_ButtonSprites;
            }
        }

        public bool canSpecialAction
        {
            get
            {
                return m_Unit.stats.willpower >= m_WillpowerCost && m_Unit.turn.hasAction;
            }
        }

        public string hoverText
        {
            get
            {
                return HelpBoxController.instance.GetNameFromKey(helpTextKey);
            }
        }

        public string helpTextKey
        {
            get
            {
                return s_HelpKey;
            }
        }

        public UnitManager unit
        {
            get
            {
                return m_Unit;
            }

            set
            {
                m_Unit = value;
                m_Unit.specialAbility2 = this;
            }
        }

        private void Awake()
        {
            unit = GetComponent<UnitManager>();
            // Animator requests wait until bundle loading starts. RequestAnimations unsubscribes
            // itself so it runs once, and OnDestroy removes the handler if it never ran.
            AssetBundleLoader.OnStartLoadingBundles += RequestAnimations;

            // The rising sound is on the beam-up transform and the falling sound is on the
            // secondary beam object.
            m_BeamUpSound = m_BeamUp.GetComponent<AudioSource2D>();
            m_BeamDownSound = m_SecondaryBeam.GetComponent<AudioSource2D>();
        }

        private void OnDestroy()
        {
            AssetBundleLoader.OnStartLoadingBundles -= RequestAnimations;
        }

        private void RequestAnimations()
        {
            AssetBundleLoader.instance.RequestAnimator(m_PrimaryBeam, s_Part1Name, false);
            AssetBundleLoader.instance.RequestAnimator(m_SecondaryBeam, s_Part2Name, false);
            AssetBundleLoader.OnStartLoadingBundles -= RequestAnimations;
        }

        /// <summary>
        /// Runs only while enabled, from ClickAction until a click resolves targeting, or until
        /// EndSpecialAttack.
        /// </summary>
        private void Update()
        {
            // A right click cancels: the border fades, listeners are told the targets are cleared,
            // the selection is reset and the unit goes back to action selection.
            if (Inputs.KeyUp(Inputs.Key.RightClick))
            {
                Inputs.EatKeys();

                enabled = false;
                UnitUI.instance.Hide();
                GridUI.instance.HideMoves();
                BorderBuilder.instance.Fade(m_RangeBorder, false, true, false);
                // A new list is assigned instead of clearing the old one, so the list passed to
                // Fade is left unchanged.
                m_RangeBorder = new List<Image>();

                if (PlayerInteraction.OnClearTargets != null)
                {
                    PlayerInteraction.OnClearTargets(m_AllTargets);
                }
                m_AllTargets.Clear();
                m_Target = null;

                m_Unit.playerInteraction.EnableUnit();
                m_Unit.playerInteraction.GoToSelectAction();
            }
            else if (Inputs.KeyUp(Inputs.Key.LeftClick) && m_AllTargets.Count > 0)
            {
                Inputs.EatKeys();

                enabled = false;
                UnitUI.instance.Hide();
                GridUI.instance.HideMoves();
                BorderBuilder.instance.Fade(m_RangeBorder, false, true, false);
                m_RangeBorder = new List<Image>();

                if (PlayerInteraction.OnClearTargets != null)
                {
                    PlayerInteraction.OnClearTargets(m_AllTargets);
                }
                // The camera pans back to the unit first, and HoldForPanToTahira waits for the pan
                // before starting the attack.
                CombatCamera.instance.MoveCamera(m_Unit.transform.position);
                StartCoroutine(HoldForPanToTahira());
            }
            else
            {
                CheckTile(Inputs.tile);
            }
        }

        private void CheckTile(IntVector2 tile)
        {
            // Retargets only for a non-null tile that is in bounds, differs from the current
            // target and lies within m_Range of the unit. Further frames on the same tile do
            // nothing.
            if (tile != null && Grid.instance.IsInBounds(tile) && tile != m_Target && tile.Distance(m_Unit.movement.position) <= m_Range)
            {
                m_Target = tile;

                // The highlight is a 3x3 square whose corner is at (x-1, y-1); for target (5,7) it
                // starts at (4,6).
                GridUI.instance.ShowAttackArea(m_Target.x - 1, m_Target.y - 1, 3, 3);

                if (PlayerInteraction.OnClearTargets != null)
                {
                    PlayerInteraction.OnClearTargets(m_AllTargets);
                }
                m_AllTargets.Clear();

                UnitUI.instance.Hide();

                // Targets are the enemy on the tile itself plus enemies on its orthogonal
                // neighbours, each shown with a damage preview; allies are ignored.
                UnitManager _unitHit = Grid.instance.GetUnit(m_Target);

                if (_unitHit && _unitHit.faction != m_Unit.faction)
                {
                    UnitUI.instance.ShowDamageIcon(PredictDamage(_unitHit), _unitHit.transform.position);
                    m_AllTargets.Add(_unitHit);
                }

                foreach (IntVector2 position in Grid.instance.OrthogonalAdjacents(m_Target))
                {
                    _unitHit = Grid.instance.GetUnit(position);

                    if (_unitHit && _unitHit.faction != m_Unit.faction)
                    {
                        UnitUI.instance.ShowDamageIcon(PredictDamage(_unitHit), _unitHit.transform.position);
                        m_AllTargets.Add(_unitHit);
                    }
                }

                if (PlayerInteraction.OnTargetUnits != null)
                {
                    PlayerInteraction.OnTargetUnits(m_AllTargets);
                }
            }
        }

        private IEnumerator HoldForPanToTahira()
        {
            while (CombatCamera.instance.autoMoving)
            {
                yield return null;
            }

            // The combat camera stays off during the rising beam; TransitionBetweenBeams turns it
            // back on.
            CombatCamera.instance.enabled = false;
            StartSpecialAttack(m_AllTargets);
        }

        /// <summary>
        /// Scripted replay whose waits are real seconds derived from frame counts; for example,
        /// m_DelayFront 20 gives 20/24 ≈ 0.83 s. It pans StoryCamera to target over panTime, then
        /// plays Hit on hitTargets and Dead on killTargets. It deals no damage, spends no willpower
        /// and does not read m_Target.
        /// </summary>
        public IEnumerator AnimateOutOfCombat(Vector2 target, IntVector2 facing, List<UnitManager> hitTargets, List<UnitManager> killTargets, float panTime)
        {
            unit.movement.FaceDirection(facing);

            m_BeamUpSound.Play();
            m_Unit.animator.SetTrigger(s_AltSpec);

            yield return new WaitForSeconds((m_Unit.movement.facingUp ? m_DelayBack : m_DelayFront) / _Framerate);

            AnimatePrimaryBeam();

            yield return new WaitForSeconds(m_PrimaryBeamFrames / _Framerate);

            // This is where we will start our secondary attack.
            StoryCamera.instance.Move(target, panTime);

            yield return new WaitForSeconds(panTime);

            yield return StartCoroutine(AnimateSecondaryBeam(target));

            for (int i = 0; i < hitTargets.Count; i++)
            {
                hitTargets[i].animator.SetTrigger(UnitManager._AnimTriggers[(int)UnitManager.AnimType.Hit]);
            }
            for (int i = 0; i < killTargets.Count; i++)
            {
                killTargets[i].animator.SetTrigger(UnitManager._AnimTriggers[(int)UnitManager.AnimType.Dead]);
            }

            yield return new WaitForSeconds(m_SecondaryBeamFrames / _Framerate);
        }
        
        public void StartSpecialAttack(List<UnitManager> targets)
        {
            // Marks this as the unit's current special attack before setup begins.
            m_Unit.currentSpecialAttack = this;

            StartCoroutine(SetupSpecialAttack(targets));
        }

        private IEnumerator SetupSpecialAttack(List<UnitManager> targets)
        {
            if (m_Unit.combat.OnTryTargetUnits != null)
            {
                m_Unit.combat.OnTryTargetUnits(targets, unit.movement.position);
            }

            if (UnitCombat.OnUseSpecial != null)
            {
                UnitCombat.OnUseSpecial(unit, typeof(MagicMortar));
            }

            // Willpower is spent only after SetupFight completes. The facing uses m_Target, so the
            // target tile must still be set when this runs.
            yield return StartCoroutine(m_Unit.combat.SetupFight(targets));

            m_Unit.stats.ChangeWillpower(-m_WillpowerCost);
            m_Unit.movement.FaceDirection(m_Target - m_Unit.movement.position);

            m_BeamUpSound.Play();
            m_Unit.animator.SetTrigger(s_AltSpec);
            // The primary beam fires on an animation event after the delay for the current facing.
            m_Unit.animationEventManager.AddEvent(FirePrimaryBeam, m_Unit.movement.facingUp ? m_DelayBack : m_DelayFront);
        }

        private void FirePrimaryBeam()
        {
            AnimatePrimaryBeam();

            // Queues the switch to the falling beam after m_PrimaryBeamFrames.
            m_Unit.animationEventManager.AddEvent(TransitionBetweenBeams, m_PrimaryBeamFrames);
        }

        private void AnimatePrimaryBeam()
        {
            // The offsets, and a pulse mirrored with x scale -1 when facing up, match the beam to
            // the unit's facing.
            m_BeamUp.localPosition = unit.movement.facingUp ? _BeamUpBack : _BeamUpFront;
            m_PulseUp.localPosition = unit.movement.facingUp ? _PulseUpBack : _PulseUpFront;
            Vector3 _scale = m_PulseUp.localScale;
            _scale.x = unit.movement.facingUp ? -1 : 1;
            m_PulseUp.localScale = _scale;
            m_PrimaryBeam.SetTrigger(_Fire);
        }

        private void TransitionBetweenBeams()
        {
            CombatCamera.instance.enabled = true;
            // Pans to the target tile; FireSecondaryBeam waits until the pan stops before the beam
            // drops.
            CombatCamera.instance.MoveCamera(Grid.instance.ToWorld(m_Target));

            StartCoroutine(FireSecondaryBeam());
        }

        private IEnumerator FireSecondaryBeam()
        {
            while (CombatCamera.instance.autoMoving)
            {
                yield return null;
            }

            yield return StartCoroutine(AnimateSecondaryBeam(Grid.instance.ToWorld(m_Target)));

            // Damage lands right after the falling beam's Fire trigger, which AnimateSecondaryBeam
            // sets after m_WaitBeforeSecondary seconds.
            foreach (UnitManager target in m_AllTargets)
            {
                m_Unit.combat.MakeAttack(target, m_Unit.stats.DetermineAttack(target, null));
            }

            for (int i = 0; i < m_ScreenShake.Length; ++i)
            {
                ScreenShake.instance.AddShake(m_ScreenShake[i]);
            }

            // EndAttack is scheduled after m_SecondaryBeamFrames, which gives the falling beam's
            // animation time to play.
            m_Unit.animationEventManager.AddEvent(m_Unit.combat.EndAttack, m_SecondaryBeamFrames);
        }

        private IEnumerator AnimateSecondaryBeam(Vector2 target)
        {
            // Moves the beam by the gap between its current position and target in x and y.
            m_SecondaryBeam.transform.Translate(target - (Vector2)m_SecondaryBeam.transform.position);

            m_BeamDownSound.Play();

            yield return new WaitForSeconds(m_WaitBeforeSecondary);
            m_SecondaryBeam.SetTrigger(_Fire);
        }

        public void EndSpecialAttack()
        {
            // The action is spent here, once the attack has finished. Then the selection is reset
            // and control returns to the unit.
            m_Unit.turn.UseAction();

            m_AllTargets.Clear();
            m_Target = null;
            enabled = false;
            m_Unit.playerInteraction.EnableUnit();
        }

        public List<IntVector2> GetValidAttacks(IntVector2 v)
        {
            // Always empty, because targets come from CheckTile's tile picking rather than from a
            // list of spaces.
            return new List<IntVector2>();
        }

        public List<UnitManager> GetSecondaryTargets(UnitManager mainTarget)
        {
            // Returns nothing when m_Target is off the grid. Otherwise mainTarget is listed first
            // without any check, followed by enemies on m_Target and its orthogonal neighbours.
            if (!Grid.instance.IsInGrid(m_Target))
            {
                return new List<UnitManager>();
            }

            List<UnitManager> _targets = new List<UnitManager>() { mainTarget };
            UnitManager _secondary = Grid.instance.GetUnit(m_Target);

            if (_secondary != null && _secondary.faction != m_Unit.faction)
            {
                _targets.Add(_secondary);
            }

            foreach (IntVector2 position in Grid.instance.OrthogonalAdjacents(m_Target))
            {
                _secondary = Grid.instance.GetUnit(position);

                if (_secondary != null && _secondary.faction != m_Unit.faction)
                {
                    _targets.Add(_secondary);
                }
            }

            return _targets;
        }

        public AITurn GetBestSpecialAction(PathInfo aiMove)
        {
            return new AITurn();
        }

        public void ClickAction()
        {
            enabled = true;
            m_Unit.playerInteraction.CedeControl();

            // Marks every in-grid cell within m_Range of the unit by scanning the surrounding
            // square. IsInGrid is checked first, so negative or oversized indices never reach the
            // array. Example: a unit at (2,2) scans x from -7 to 11.
            bool[,] _territory = new bool[Grid.instance.dimensions.x, Grid.instance.dimensions.y];

            for (int x = m_Unit.movement.position.x - m_Range; x <= m_Unit.movement.position.x + m_Range; ++x)
            {
                for (int y = m_Unit.movement.position.y - m_Range; y <= m_Unit.movement.position.y + m_Range; ++y)
                {
                    if (Grid.instance.IsInGrid(x, y) && m_Unit.movement.position.Distance(x, y) <= m_Range)
                    {
                        _territory[x, y] = true;
                    }
                }
            }

            m_RangeBorder = BorderBuilder.instance.BuildBorder(_territory, null, m_RangeColor, GridUI.instance.externalTilesParent);

            BorderBuilder.instance.Fade(m_RangeBorder, true, false, true);

            // Evaluates the tile already under the cursor, so the preview appears without waiting
            // for the next Update.
            CheckTile(Inputs.tile);
        }

        public void HoverAction(bool hover)
        {
        }

        public int PredictDamage(UnitManager target, IntVector2 predictionPosition = null)
        {
            // Damage ignores predictionPosition; FireSecondaryBeam uses the same DetermineAttack
            // call.
            return m_Unit.stats.DetermineAttack(target, null);
        }
    }
}
