/*
 * Keeps a floating stat shield above one combat unit. SetUnit binds it to a unit, subscribes to
 * the unit's stat, hover, target and death events, and pushes the current values into the text
 * fields. Each Update moves the shield over the unit and recomputes two flags: whether the unit
 * can still act, and whether the shield should show. A change in either flag starts a coroutine
 * that tints the images or fades the alpha over _FadeTime. A rank rise to Experienced or Elite
 * runs a sequence that holds the shield visible until it ends, and a death event destroys the
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Echoes.Units;

namespace Echoes
{
	public class UnitShieldManager : MonoBehaviour
	{
		#region Class Constants
		/// <summary>
		/// Seconds for both the alpha fade and the white/grey tint change; FadeImage also uses it
		/// to convert between alpha and elapsed time.
		/// </summary>
		private const float _FadeTime = 0.2f;
		/// <summary>
		/// Seconds RankSequence waits after firing the rank-up animation before it can release the
		/// visibility hold.
		/// </summary>
		private const float _RankUpTime = 1.3666667f;

		//Animator trigger checks
		private const string _Fire = "Fire";
		#endregion

		[SerializeField]
		private Text m_Health = null;
		[SerializeField]
		private Text m_Guard = null;
		[SerializeField]
		private Text m_Willpower = null;
		[SerializeField]
		private Text m_Movement = null;
		/// <summary>
		/// Indexed by the rank's integer value minus 2, so only ranks above Recruit read it; a rank
		/// whose value is 2 takes element 0.
		/// </summary>
		[Header("Rank Displays")]
		[SerializeField]
		private Sprite[] m_RankSprites = new Sprite[3];
		[SerializeField]
		private Image m_RankImage = null;

		#region Components
		private Image m_BaseImage = null;
		private Image baseImage
		{
			get
			{
				// Fetched on first use and then cached.
				return m_BaseImage ?? (m_BaseImage = GetComponent<Image>());
			}
		}
		[SerializeField]
		private Sprite m_BaseSprite = null;
		[SerializeField]
		private Sprite m_GuardBroken = null;

		[SerializeField]
		private Animator m_RankUpAnimatiom = null;

		private TransparencySetter m_Transparency = null;
		private TransparencySetter transparency
		{
			get
			{
				return m_Transparency ?? (m_Transparency = GetComponent<TransparencySetter>());
			}
		}
		#endregion
		private UnitManager m_Unit = null;
		/// <summary>
		/// World offset that puts the shield 1.6 units above the unit's position.
		/// </summary>
		private static readonly Vector2 _VerticalOffset = new Vector2(0, 1.6f);

		/// <summary>
		/// Last visibility and active flags handed to the display coroutines; Update only starts a
		/// coroutine when the freshly computed flag differs from these.
		/// </summary>
		private bool m_VisibleState = true;
		private bool m_ActiveState = true;
		private bool m_Hover = false;
		private bool m_Target = false;
		/// <summary>
		/// While true, Update forces the shield visible; RankSequence sets and clears it, and
		/// OnDisable clears it because a disabled object's coroutines stop.
		/// </summary>
		private bool m_RankingUp = false;

		#region Coroutine storage
		/// <summary>
		/// Running fade and tint coroutines, kept so a new change can stop the old one first
		/// instead of having two drive the same alpha or colour.
		/// </summary>
		private Coroutine m_CurrentFade = null;
		private Coroutine m_CurrentActiveState = null;
		#endregion

		private void OnEnable()
		{
			// Only a shield already bound to a unit is reset. Setting both flags false with zero
			// alpha and a half-grey tint makes the next Update see a mismatch, so it fades and
			// tints the shield back to its current state rather than popping it in.
			if (m_Unit != null)
			{
				m_VisibleState = false;
				m_ActiveState = false;
				transparency.SetBaseAlpha(0);
				Color newColor = baseImage.color;
				for (int i = 0; i < 3; i++)
				{
					newColor[i] = 0.5f;
				}
				baseImage.color = newColor;
				m_RankImage.color = newColor;
			}
		}

		private void OnDisable()
		{
			m_RankingUp = false;
			if (m_Unit)
			{
				// Restores the unit's saturation, which UpdateActiveState may have lowered, so a
				// disabled shield leaves no greyed unit behind.
				m_Unit.unitEffects.UpdateSaturation(true);
			}
		}

		private void Update()
		{
			if (m_Unit == null)//If our unit is null, return
			{
				return;
			}

			// Moves by the gap between the shield and the point above the unit, so the shield
			// tracks the unit every frame.
			transform.Translate((Vector2)m_Unit.transform.position + _VerticalOffset - (Vector2)transform.position);
			// Active unless we are in combat with a player unit while the player faction has the
			// turn or stealth is on; even then it stays active while the unit has an action and
			// either movement, an attack or a special action left. Example: player's turn,
			// hasAction true, movement 0, no attack and no special action gives inactive, so the
			// shield and unit turn grey.
			bool newActiveState = !(CombatManager.inCombat && m_Unit.faction == CombatManager.Faction.Player && (CombatManager.instance.activeFaction == CombatManager.Faction.Player || Echoes.Stealth.StealthManager.instance.inStealth)) || (m_Unit.turn.hasAction && (m_Unit.turn.movement > 0 || m_Unit.turn.canAttack || m_Unit.canSpecialAction));
			if (m_ActiveState != newActiveState)
			{
				UpdateActiveState(newActiveState);
			}
			// A unit that is not in the grid never shows a shield.
			bool newVisibility = Grid.instance.IsInGrid(m_Unit);
			if (CombatEventManager.combatInProgress)
			{
				// A ^ !B is true exactly when A equals B. A unit in the combat shows when it is
				// not the active unit and no counter or denialInProgress runs, or when it is the
				// active unit and one does.
				newVisibility &= (CombatEventManager.IsUnitInCombat(m_Unit) ^ !((CombatManager.instance.activeUnit == m_Unit) == (CombatEventManager.counterInProgress || CombatEventManager.denialInProgress)));
			}
			else
			{
				// Outside a combat event the shield shows when shields are globally up, the unit
				// is hovered or targeted, or it is the active unit.
				newVisibility &= CombatOverlay.instance.shieldsUp || m_Hover || m_Target || CombatManager.instance.activeUnit == m_Unit;
			}
			// A running rank-up sequence overrides every condition above.
			newVisibility |= m_RankingUp;
			if (m_VisibleState != newVisibility)
			{
				UpdateVisibility(newVisibility);
			}
		}

		#region Display functions
		private void UpdateVisibility(bool newVisibility)
		{
			if (m_CurrentFade != null)
			{
				StopCoroutine(m_CurrentFade);
			}
			// An inactive object cannot start coroutines, so the alpha is set at once instead.
			if (isActiveAndEnabled)
			{
				m_CurrentFade = StartCoroutine(FadeImage(newVisibility));
			}
			else
			{
				transparency.SetBaseAlpha(newVisibility ? 1 : 0);
			}
			m_VisibleState = newVisibility;
		}

		private void UpdateActiveState(bool activeState)
		{
			// Saturation changes at once while the tint blends over _FadeTime.
			m_Unit.unitEffects.UpdateSaturation(activeState);
			if (m_CurrentActiveState != null)
			{
				StopCoroutine(m_CurrentActiveState);
			}
			m_CurrentActiveState = StartCoroutine(SwitchColor(activeState ? Color.white : Color.grey));
			m_ActiveState = activeState;
		}
		#endregion

		public void SetUnit(UnitManager unit, Transform parent)
		{
			m_Unit = unit;
			// Ranks up to Recruit have no badge; higher ranks pick a sprite by the m_RankSprites
			// indexing rule.
			if (m_Unit.stats.rank > UnitStats.Rank.Recruit)
			{
				m_RankImage.sprite = m_RankSprites[(int)m_Unit.stats.rank - 2];
				m_RankImage.enabled = true;
			}
			else
			{
				m_RankImage.enabled = false;
			}

			//Subscribe to updates from the unit's stats
			m_Unit.turn.OnMovementUpdate += UpdateMovement;
			m_Unit.stats.OnGuardUpdate += UpdateGuard;
			m_Unit.stats.OnHealthUpdate += UpdateHealth;
			m_Unit.stats.OnWillpowerUpdate += UpdateWillpower;
			m_Unit.stats.OnRankUpdate += UpdateRank;
			m_Unit.stats.OnSetRank += SetRank;
			UnitCombat.OnUnitDeath += CheckIfDead;
			Inputs.OnGridUnitHover += CheckIfHovering;
			PlayerInteraction.OnTargetUnits += TargetCheck;
			PlayerInteraction.OnClearTargets += ClearTargetCheck;

			//Set starting states properly
			UpdateMovement(m_Unit.turn.effectiveMovement);
			UpdateGuard(m_Unit.stats.currentGuard);
			UpdateHealth(m_Unit.stats.currentHP);
			UpdateWillpower(m_Unit.stats.willpower);
			GetComponent<TransparencySetter>().SetSprite(unit.sprite);
			// worldPositionStays true keeps the shield's world position when it moves under the
			// spawner.
			transform.SetParent(parent, true);
			// Catches a unit already under the cursor, since the hover event only fires on change.
			m_Hover = Inputs.unit == m_Unit;
		}

		private void SetRank(UnitStats.Rank newRank)
		{
			// Reads the rank from the stats rather than from newRank.
			if (m_Unit.stats.rank > UnitStats.Rank.Recruit)
			{
				m_RankImage.sprite = m_RankSprites[(int)m_Unit.stats.rank - 2];
				m_RankImage.enabled = true;
			}
			else
			{
				m_RankImage.enabled = false;
			}
		}

		private void OnDestroy()
		{
			//Unset our updater functions
			//Stop all coroutines in case they update after we're removed
			StopAllCoroutines();
			if (m_Unit)
			{
				if (m_Unit.turn)
				{
					m_Unit.turn.OnMovementUpdate -= UpdateMovement;
				}
				if (m_Unit.stats)
				{
					m_Unit.stats.OnGuardUpdate -= UpdateGuard;
					m_Unit.stats.OnHealthUpdate -= UpdateHealth;
					m_Unit.stats.OnWillpowerUpdate -= UpdateWillpower;
					m_Unit.stats.OnRankUpdate -= UpdateRank;
				}
			}
			Inputs.OnGridUnitHover -= CheckIfHovering;
			UnitCombat.OnUnitDeath -= CheckIfDead;
			PlayerInteraction.OnTargetUnits -= TargetCheck;
			PlayerInteraction.OnClearTargets -= ClearTargetCheck;
			if (m_Unit)
			{
				if (m_Unit.turn)
				{
					m_Unit.turn.OnMovementUpdate -= UpdateMovement;
				}
				if (m_Unit.stats)
				{
					m_Unit.stats.OnGuardUpdate -= UpdateGuard;
					m_Unit.stats.OnHealthUpdate -= UpdateHealth;
					m_Unit.stats.OnWillpowerUpdate -= UpdateWillpower;
					m_Unit.stats.OnRankUpdate -= UpdateRank;
					m_Unit.stats.OnSetRank -= SetRank;
				}
			}
		}

		#region Player stat trackers

		private void CheckIfHovering(UnitManager unit)
		{
			m_Hover = unit == m_Unit;
		}

		private void CheckIfDead(UnitManager unit)
		{
			if (unit == m_Unit)
			{
				// Every visible part is turned off first because Destroy only removes the object
				// at the end of the frame.
				baseImage.enabled = false;
				m_RankImage.enabled = false;
				m_Health.enabled = false;
				m_Willpower.enabled = false;
				m_Guard.enabled = false;
				m_Movement.enabled = false;
				Destroy(gameObject);
			}
		}

		private void UpdateGuard(int guard)
		{
			m_Guard.text = guard.ToString();
			// Guard of zero or below swaps the base to the broken sprite; the number hides based
			// on the stats' current guard rather than the passed value.
			baseImage.sprite = guard > 0 ? m_BaseSprite : m_GuardBroken;
			m_Guard.enabled = m_Unit.stats.currentGuard > 0;
		}

		private void UpdateHealth(int health)
		{
			m_Health.text = health.ToString();
		}

		private void UpdateMovement(int movePoints)
		{
			m_Movement.text = movePoints.ToString();
		}

		private void UpdateWillpower(int willpower)
		{
			m_Willpower.text = willpower.ToString();
		}

		private void TargetCheck(List<UnitManager> targets)//This function assumes that updates are called once per target per unit
		{
			if (!m_Target && targets.Contains(m_Unit))
			{
				m_Target = true;
			}
		}

		private void ClearTargetCheck(List<UnitManager> targets)//This function assumes that updates are called once per target per unit
		{
			if (m_Target && targets.Contains(m_Unit))
			{
				m_Target = false;
			}
		}

		private void UpdateRank(UnitStats.Rank newRank)
		{
			// Only these two ranks start the rank-up sequence.
			if (newRank == UnitStats.Rank.Experienced || newRank == UnitStats.Rank.Elite)
			{
				StartCoroutine(RankSequence(newRank));
			}
		}
		#endregion

		#region Coroutines
		private IEnumerator SwitchColor(Color newColor)
		{
			// Blends only the red, green and blue channels from the starting colour, leaving alpha
			// to FadeImage; Mathf.Lerp clamps the last step when currentTime overshoots _FadeTime.
			Color startColor = baseImage.color;
			float currentTime = 0;
			while (currentTime < _FadeTime)
			{
				currentTime += Time.deltaTime;
				Color color = baseImage.color;
				for (int i = 0; i < 3; i++)
				{
					color[i] = Mathf.Lerp(startColor[i], newColor[i], currentTime / _FadeTime);
				}
				baseImage.color = color;
				m_RankImage.color = color;
				yield return null; //Wait until the end of the frame
			}
			// Cleared so UpdateActiveState does not try to stop a finished coroutine.
			m_CurrentActiveState = null;
		}

		private IEnumerator FadeImage(bool fadeIn)
		{
			// Starts the clock at the point matching the current alpha, so reversing mid-fade
			// continues from there. Example: alpha 0.5 gives 0.1 s. A fade-in then runs 0.1 s from
			// 0.5 to 1. A fade-out starts at 0.2 - 0.1 = 0.1 s, where Lerp(1, 0, 0.5) is also 0.5.
			float time = transparency.alpha * _FadeTime;
			if (!fadeIn)
			{
				time = _FadeTime - time;
			}
			while (time < _FadeTime)
			{
				time += Time.deltaTime;
				transparency.SetBaseAlpha(Mathf.Lerp(fadeIn ? 0 : 1, fadeIn ? 1 : 0, time / _FadeTime));
				yield return null; //Wait until the end of the frame
			}
			m_CurrentFade = null;
		}


		private IEnumerator RankSequence(UnitStats.Rank newRank)
		{
			// Set first so Update keeps the shield visible; the wait lets the fade-in finish
			// before the text, animation and sound play.
			m_RankingUp = true;
			yield return new WaitForSeconds(_FadeTime);
			UnitUI.instance.ShowRankUpText(transform.position + Vector3.up);
			m_RankUpAnimatiom.SetTrigger(_Fire);
			CombatManager.instance.rankUpSound.Play();
			// The badge switches to the new rank's sprite only once the animation fires.
			m_RankImage.sprite = m_RankSprites[(int)m_Unit.stats.rank - 2];
			m_RankImage.enabled = true;
			yield return new WaitForSeconds(_RankUpTime);
			// The hold lasts until any running combat event ends, so the shield stays up through
			// it.
			while (CombatEventManager.combatInProgress)
			{
				yield return null;
			}
			m_RankingUp = false;
		}

		#endregion
	}
}
