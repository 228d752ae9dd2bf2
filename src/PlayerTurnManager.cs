/*
 * Chooses which player unit is active during the player faction's phase and ends that phase on
 * request. SetActiveUnits supplies the turn group. Units activated from outside it are tracked as
 * extra units, and both lists count toward readyToAdvance and unit cycling. Clicks, the cycle key
 * and unit deaths or deactivation change the active unit, falling back to the eligible unit
 * nearest the camera. Pause sources suspend input until every source resumes. Disabling the
 * component stops input and automatic reselection until SetActiveUnits enables it again.
 */
using System.Collections.Generic;
using UnityEngine;
using Echoes.CameraTools;
using Echoes.Units;
using Echoes.Stealth;

namespace Echoes {
    public class PlayerTurnManager : MonoBehaviour, IFactionManager {
        private int m_CycleIndex;
        private UnitManager m_ActiveUnit;
        private bool m_PlayerInitiatedUnitChange;
        private bool m_PannedToActiveUnit;
        /// <summary>
        /// Units handed in by SetActiveUnits for this phase.
        /// </summary>
        private List<UnitManager> m_TurnGroupUnits = new List<UnitManager>();
        /// <summary>
        /// Player units made active that were not in the turn group; they still count for
        /// readyToAdvance and cycling.
        /// </summary>
        private List<UnitManager> m_ExtraActiveUnits = new List<UnitManager>();
        /// <summary>
        /// Distinct objects holding a pause; input resumes only after all of them call Resume.
        /// </summary>
        private List<object> m_PauseSources = new List<object>();

        private static PlayerTurnManager _Instance = null;

        public event System.Action OnFactionEndTurn;

        public static PlayerTurnManager instance {
            get
            {
                // Found once by scene search and cached; OnDestroy clears the cache so the next
                // access searches again.
                return _Instance ?? (_Instance = FindObjectOfType<PlayerTurnManager>());
            }
        }

        public bool readyToAdvance {
            get {
                // An empty turn group is never ready; otherwise ready means no group or extra unit
                // can still be made active.
                if (m_TurnGroupUnits.Count == 0) {
                    return false;
                }

                for (int i = 0; i < m_TurnGroupUnits.Count; ++i) {
                    if (CanBeMadeActive(m_TurnGroupUnits[i])) {
                        return false;
                    }
                }

                for (int i = 0; i < m_ExtraActiveUnits.Count; ++i) {
                    if (CanBeMadeActive(m_ExtraActiveUnits[i])) {
                        return false;
                    }
                }

                return true;
            }
        }

        private bool CanBeAutoSelected(UnitManager unit) {
            return unit.turn.canTakeAnyAction && CanBeMadeActive(unit);
        }

        private bool CanBeMadeActive(UnitManager unit) {
            // Eligible means: present, player faction, able to act or move, not waiting,
            // player-controlled, alive, not in stealth (when a StealthManager exists, the unit
            // isn't in it and stealth isn't active), and on the grid.
            return unit && unit.faction == CombatManager.Faction.Player && (unit.turn.canTakeAnyAction || unit.turn.canMove) && !unit.playerInteraction.waiting &&
                unit.control == UnitManager.UnitController.Player && !unit.stats.dead && (!StealthManager.instance || (!StealthManager.instance.Contains(unit) && !StealthManager.instance.inStealth)) && Grid.instance.IsInGrid(unit);
        }

        private void Awake() {
            // ClearUnits runs on each phase advance, so every phase starts from the units
            // SetActiveUnits passes in.
            CombatManager.instance.OnAdvancePhase += ClearUnits;
            CombatManager.instance.OnResetCombat += Reset;
            UnitCombat.OnUnitDeath += CheckUnitDeath;
            PlayerInteraction.OnUnitInactive += ResetActiveUnit;
        }

        private void OnDestroy() {
            _Instance = null;
            UnitCombat.OnUnitDeath -= CheckUnitDeath;
            PlayerInteraction.OnUnitInactive -= ResetActiveUnit;
        }

        private void Update() {
            // Input is ignored while a blocking layer above the tutorial layer is open or any pause source is
            // held.
            if (TransparencyButton.highestBlockedLayer > TransparencyButton.Layer.TutorialLayer || m_PauseSources.Count > 0) {
                return;
            }

            if (Inputs.KeyUp(Inputs.Key.AdvanceTurn)) {
                Inputs.EatKeys();
                EndGroupTurn();
                return;
            }

            // A click on a player-controlled unit that can act or move selects it outright when
            // none is active, or switches to it when the current unit allows switching.
            if (Inputs.KeyUp(Inputs.Key.LeftClick) && Inputs.unit && Inputs.unit.control == UnitManager.UnitController.Player) {
                // NEW UNIT
                if (Inputs.unit.turn.canTakeAnyAction || Inputs.unit.turn.canMove) {
                    if (!m_ActiveUnit) {
                        SetActiveUnit(Inputs.unit);
                        Inputs.EatKeys();
                        return;
                    } else if (m_ActiveUnit.playerInteraction.canSwitch && Inputs.unit != m_ActiveUnit) {
                        ForceUnitChange(Inputs.unit);
                        Inputs.EatKeys();
                        return;
                    }
                }
            }

            if (Inputs.KeyUp(Inputs.Key.CycleActive)) {
                CycleThroughUnits();
            }
        }

        public void PanToUnit() {
            if (CombatManager.instance.activeFaction != CombatManager.Faction.Player) {
                return;
            }

            // execute can switch
            if (m_ActiveUnit && !m_ActiveUnit.playerInteraction.canSwitch) {
                return;
            }

            // The first call after a unit becomes active pans the camera to it; later calls cycle
            // to the next unit, since only SetActiveUnit clears the pan flag.
            if (m_ActiveUnit && !m_PannedToActiveUnit) {
                CombatCamera.instance.MoveCamera(m_ActiveUnit.transform.position);
                m_PannedToActiveUnit = true;
            } else {
                CycleThroughUnits();
            }
        }

        public void CycleThroughUnits() {
            if (m_ActiveUnit && !m_ActiveUnit.playerInteraction.canSwitch) {
                return;
            }

            UnitManager nextUnit = null;
            // Indices span the turn group, then the extra units, then CombatManager.allUnits: with
            // 2, 1 and 5 units, index 7 reads allUnits[4] and the next index wraps to 0. The scan
            // stops after one full loop.
            int tempIndex = m_CycleIndex;
            while (!nextUnit) {
                UnitManager unit = null;

                if (tempIndex < m_TurnGroupUnits.Count) {
                    unit = m_TurnGroupUnits[tempIndex];
                } else if (tempIndex < m_TurnGroupUnits.Count + m_ExtraActiveUnits.Count) {
                    unit = m_ExtraActiveUnits[tempIndex - m_TurnGroupUnits.Count];
                } else {
                    unit = CombatManager.instance.allUnits[tempIndex - m_TurnGroupUnits.Count - m_ExtraActiveUnits.Count];
                }

                if (unit && CanBeMadeActive(unit)) {
                    nextUnit = unit;
                }

                tempIndex = (tempIndex + 1) % (m_TurnGroupUnits.Count + m_ExtraActiveUnits.Count + CombatManager.instance.allUnits.Count);
                if (tempIndex == m_CycleIndex) {
                    break;
                }
            }

            // The saved index is the one after the chosen unit, so the next cycle resumes past it;
            // with no eligible unit the index ends where it started.
            m_CycleIndex = tempIndex;
            if (nextUnit) {
                ForceUnitChange(nextUnit);
            }
        }

        public bool UnitIsActiveThisPhase(UnitManager unit) {
            return m_TurnGroupUnits.Contains(unit) || m_ExtraActiveUnits.Contains(unit);
        }

        public void ForceUnitChange(UnitManager newActive) {
            if (m_ActiveUnit) {
                // Set before DisableUnit, so ResetActiveUnit, if reached from it, skips choosing
                // the nearest unit while SetActiveUnit is about to choose one.
                m_PlayerInitiatedUnitChange = true;
                m_ActiveUnit.playerInteraction.DisableUnit();
            }

            SetActiveUnit(newActive);
        }

        public void Pause(object obj) {
            // A source already held is not added twice, so one Resume from it releases it.
            if (!m_PauseSources.Contains(obj)) {
                m_PauseSources.Add(obj);
            }

            if (m_ActiveUnit != null && m_ActiveUnit.playerInteraction.enabled) {
                m_ActiveUnit.playerInteraction.Suspend();
            }
        }

        public void Resume(object obj) {
            // Only the removal of the last held source resumes; an unknown source, or one of
            // several, changes nothing.
            if (!m_PauseSources.Remove(obj) || m_PauseSources.Count != 0) {
                return;
            }

            if (m_ActiveUnit != null) {
                m_ActiveUnit.playerInteraction.EnableUnit();
            }

            // The current active unit, possibly null, is passed to CombatManager again on resume.
            CombatManager.instance.ChangeActiveUnit(m_ActiveUnit);
        }

        public void SetActiveUnits(List<UnitManager> units) {
            for (int i = 0; i < units.Count; ++i) {
                if (!m_TurnGroupUnits.Contains(units[i])) {
                    m_TurnGroupUnits.Add(units[i]);
                }
            }

            // Enabling turns Update's input handling back on; EndGroupTurn and Reset switch it
            // off.
            enabled = true;
            SetNearestUnitActive();
        }

        private void SetNearestUnitActive() {
            UnitManager closestUnit = null;
            float closestDist = Mathf.Infinity;
            // Picks the eligible unit nearest the camera in 2D, searching the turn group, then the
            // extra units, then all player-faction units, and moving to a later tier only if
            // earlier ones found none. If nothing qualifies, null is set and the active unit is
            // cleared.
            for (int i = 0; i < m_TurnGroupUnits.Count; ++i) {
                if (!CanBeMadeActive(m_TurnGroupUnits[i])) {
                    continue;
                }

                float checkDist = Vector2.Distance(m_TurnGroupUnits[i].transform.position, CombatCamera.instance.transform.position);
                if (checkDist < closestDist) {
                    closestDist = checkDist;
                    closestUnit = m_TurnGroupUnits[i];
                }
            }

            if (!closestUnit) {
                for (int i = 0; i < m_ExtraActiveUnits.Count; ++i) {
                    if (!CanBeMadeActive(m_ExtraActiveUnits[i])) {
                        continue;
                    }

                    float checkDist = Vector2.Distance(m_ExtraActiveUnits[i].transform.position, CombatCamera.instance.transform.position);
                    if (checkDist < closestDist) {
                        closestDist = checkDist;
                        closestUnit = m_ExtraActiveUnits[i];
                    }
                }
            }

            if (!closestUnit) {
                List<UnitManager> playerUnits = CombatManager.instance.GetUnitsInFaction(CombatManager.Faction.Player);
                for (int i = 0; i < playerUnits.Count; ++i) {
                    if (!CanBeMadeActive(playerUnits[i])) {
                        continue;
                    }

                    float checkDist = Vector2.Distance(playerUnits[i].transform.position, CombatCamera.instance.transform.position);
                    if (checkDist < closestDist) {
                        closestDist = checkDist;
                        closestUnit = playerUnits[i];
                    }
                }
            }

            SetActiveUnit(closestUnit);
        }

        public void SetActiveUnit(UnitManager unit) {
            // A unit outside this phase's lists joins the extra units, so it counts toward
            // readyToAdvance and cycling.
            if (unit && !UnitIsActiveThisPhase(unit)) {
                m_ExtraActiveUnits.Add(unit);
            }

            m_ActiveUnit = unit;
            // Cleared so the next PanToUnit pans to this unit before it cycles.
            m_PannedToActiveUnit = false;
            CombatManager.instance.ChangeActiveUnit(m_ActiveUnit);

            if (m_ActiveUnit != null) {
                m_ActiveUnit.playerInteraction.Wake();
                m_ActiveUnit.playerInteraction.EnableUnit();
            }
        }

        private void ResetActiveUnit(UnitManager activeUnit) {
            if (m_ActiveUnit != activeUnit) {
                return;
            }

            // This can call itself
            if (m_ActiveUnit == null) {
                return;
            }

            m_ActiveUnit = null;
            // Only an unprompted loss of the active unit while this manager is enabled picks the
            // nearest unit; the flag is cleared either way.
            if (!m_PlayerInitiatedUnitChange && enabled) {
                SetNearestUnitActive();
            }

            m_PlayerInitiatedUnitChange = false;
        }

        public void EndGroupTurn() {
            // Reads as (an active unit that isn't idle) or (not in combat): the turn can't end
            // mid-action or outside combat.
            if (m_ActiveUnit != null && !m_ActiveUnit.idle || !CombatManager.inCombat) {
                return;
            }

            // Disabled first, so Update input stops and ResetActiveUnit won't auto-select if
            // disabling the unit below reaches it.
            enabled = false;

            if (m_ActiveUnit != null) {
                m_ActiveUnit.playerInteraction.DisableUnit();
            }

            if (OnFactionEndTurn != null) {
                OnFactionEndTurn();
            }
        }

        private void Reset() {
            ClearUnits();
            m_ActiveUnit = null;
            m_PlayerInitiatedUnitChange = false;
            enabled = false;
            m_PauseSources.Clear();
        }

        private void CheckUnitDeath(UnitManager deadUnit) {
            if (deadUnit.faction != CombatManager.Faction.Player) {
                return;
            }

            // Searches the combined group-then-extra index space used by CycleThroughUnits.
            // Removing a unit before the cycle index shifts it back one so it keeps pointing at
            // the same unit: with index 2 and a death at 0, it becomes 1.
            for (int i = 0; i < m_TurnGroupUnits.Count + m_ExtraActiveUnits.Count; ++i) {
                if (i < m_TurnGroupUnits.Count && m_TurnGroupUnits[i] == deadUnit) {
                    if (m_CycleIndex > i) {
                        m_CycleIndex--;
                    }

                    m_TurnGroupUnits.RemoveAt(i);

                    break;
                } else if (i >= m_TurnGroupUnits.Count && m_ExtraActiveUnits.Count > 0 && m_ExtraActiveUnits[i - m_TurnGroupUnits.Count] == deadUnit) {
                    if (m_CycleIndex > i) {
                        m_CycleIndex--;
                    }

                    m_ExtraActiveUnits.RemoveAt(i - m_TurnGroupUnits.Count);

                    break;
                }
            }

            // If the dead unit was active, the replacement is chosen by distance to the camera.
            if (m_ActiveUnit == deadUnit) {
                SetNearestUnitActive();
            }
        }

        private void ClearUnits() {
            m_ExtraActiveUnits.Clear();
            m_TurnGroupUnits.Clear();
            m_CycleIndex = 0;
        }
    }
}
