/*
 * Keeps a fixed pool of editor-assigned ladders, activating some of them on tiles of a spawn range
 * and later having each active ladder spawn from a list of spawners. CreateLadders picks the
 * positions, preferring tiles spaced away from active ladders, and gives each ladder the objective
 * of the first zone containing its tile, or the default. The combat checkpoint events are
 * subscribed in Awake and removed in OnDestroy. They call Save, which writes active ladder
 * positions into XML, and Load, which sets up free ladders from those positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using UnityEngine;

namespace Echoes {
    public class LadderManager : MonoBehaviour {
		#region Constants

		private const string _LadderManager = "LadderManager";
		private const string _Ladder = "Ladder";
		private const string _X = "X";
		private const string _Y = "Y";

		#endregion Constants

		/// <summary>
		/// Filled by the first read of instance and cleared in OnDestroy, so a later read searches
		/// the scene again.
		/// </summary>
		private static LadderManager _Instance = null;
		public static LadderManager instance {
			get {
				return _Instance
					?? (_Instance = FindObjectOfType<LadderManager>());
			}
		}

		#region Editor

		[SerializeField]
		private Echoes.AI.Objective m_DefaultObjective = null;

		[SerializeField]
		private IntRect m_SpawnRange = new IntRect(0, 0, 0, 0);

		/// <summary>
		/// GetObjective checks these in array order, so where zones overlap the earlier entry wins.
		/// </summary>
		[SerializeField]
		private ObjectiveZone[] m_Zones = new ObjectiveZone[0];

		[Serializable]
		private class ObjectiveZone {
			public Echoes.AI.Objective objective;
			public IntRect zone;
		}

		/// <summary>
		/// The whole pool: ladders are reused and none are created here, so at most this many can
		/// be active at once.
		/// </summary>
		[SerializeField]
		private Ladder[] m_AllLadders = new Ladder[0];

		#endregion Editor

		/// <summary>
		/// True as soon as any ladder in the pool is active; false for an empty pool.
		/// </summary>
		public bool laddersActive {
			get {
				for (int i = 0; i < m_AllLadders.Length; ++i) {
					if (m_AllLadders[i].isActive) {
						return true;
					}
				}
				return false;
			}
		}

		void Awake() {
			Triggers.CombatCheckpoint.OnSaveCombat += Save;
			Triggers.CombatCheckpoint.OnLoadCombat += Load;
		}

		void OnDestroy() {
			_Instance = null;
			Triggers.CombatCheckpoint.OnSaveCombat -= Save;
			Triggers.CombatCheckpoint.OnLoadCombat -= Load;
		}

		/// <summary>
		/// Removes null entries from the caller's list in place, then hands active ladders to
		/// spawners round robin: with three active ladders and two spawners, they use spawners 0,
		/// 1, 0. Returns without spawning if no spawner remains.
		/// </summary>
		public void SpawnAll(List<UnitSpawnManager> spawners) {
			for (int i = 0; i < spawners.Count; ) {
				if (spawners[i] == null) {
					spawners.RemoveAt(i);
					continue;
				}
				++i;
			}

			if (spawners.Count == 0) {
				return;
			}

			int spawnIndex = 0;
			for (int i = 0; i < m_AllLadders.Length; ++i) {
				if (!m_AllLadders[i].isActive) {
					continue;
				}

				m_AllLadders[i].Spawn(spawners[spawnIndex % spawners.Count]);
				++spawnIndex;
			}
		}

		/// <summary>
		/// Activates up to count inactive ladders. spacedTiles holds tiles more than 2 away from every
		/// active ladder; freeTiles holds every tile not already occupied by a ladder. Spaced tiles are
		/// preferred, and freeTiles is used only once spacedTiles runs out.
		/// </summary>
		public void CreateLadders(int count) {
			List<IntVector2> freeTiles = new List<IntVector2>();
			List<IntVector2> spacedTiles = new List<IntVector2>();

			freeTiles.AddRange(m_SpawnRange.tiles);
			spacedTiles.AddRange(m_SpawnRange.tiles);

			// Strikes every tile within distance 2 of an active ladder from the spaced list; the
			// loop after this trims freeTiles only by exact position.
			for (int i = 0; i < m_AllLadders.Length; ++i) {
				if (!m_AllLadders[i].isActive) {
					continue;
				}

				for (int j = 0; j < spacedTiles.Count; ) {
					if (spacedTiles[j].Distance(m_AllLadders[i].position) <= 2) {
						spacedTiles.RemoveAt(j);
						continue;
					}
					++j;
				}
			}

			for (int i = 0; i < m_AllLadders.Length; ++i) {
				if (!m_AllLadders[i].isActive) {
					continue;
				}

				for (int j = 0; j < freeTiles.Count; ) {
					if (freeTiles[j] == m_AllLadders[i].position) {
						freeTiles.RemoveAt(j);
						continue;
					}
					++j;
				}
			}

			int ladderCount = 0;
			// Walks the pool in order, skipping active ladders, and stops at count or when both
			// lists are empty. After each placement both lists are trimmed around the new ladder,
			// so later picks in the same call keep the spacing rule. For example, with count 3 and
			// one spaced tile left, the first ladder takes it and the other two land on random
			// free tiles.
			for (int i = 0; i < m_AllLadders.Length; ++i) {
				if (ladderCount >= count) {
					break;
				}
				if (m_AllLadders[i].isActive) {
					continue;
				}

				if (spacedTiles.Count > 0) {
					IntVector2 position = spacedTiles[UnityEngine.Random.Range(0, spacedTiles.Count)];
					m_AllLadders[i].Setup(position, GetObjective(position.x, position.y));

					for (int j = 0; j < spacedTiles.Count; ) {
						if (spacedTiles[j].Distance(m_AllLadders[i].position) <= 2) {
							spacedTiles.RemoveAt(j);
							continue;
						}
						++j;
					}
					for (int j = 0; j < freeTiles.Count; ) {
						if (freeTiles[j] == m_AllLadders[i].position) {
							freeTiles.RemoveAt(j);
							continue;
						}
						++j;
					}
					++ladderCount;
				}
				else if (freeTiles.Count > 0) {
					IntVector2 position = freeTiles[UnityEngine.Random.Range(0, freeTiles.Count)];
					m_AllLadders[i].Setup(position, GetObjective(position.x, position.y));

					for (int j = 0; j < spacedTiles.Count; ) {
						if (spacedTiles[j].Distance(m_AllLadders[i].position) <= 2) {
							spacedTiles.RemoveAt(j);
							continue;
						}
						++j;
					}
					for (int j = 0; j < freeTiles.Count; ) {
						if (freeTiles[j] == m_AllLadders[i].position) {
							freeTiles.RemoveAt(j);
							continue;
						}
						++j;
					}
					++ladderCount;
				}
				else {
					break;
				}
			}
		}

		#region Save/Load

		/// <summary>
		/// Writes one Ladder element with X and Y attributes per active ladder under a single
		/// LadderManager element, and adds nothing when no ladder is active.
		/// </summary>
		void Save(XElement saveTarget) {
			XElement manager = null;
			for (int i = 0; i < m_AllLadders.Length; ++i) {
				if (m_AllLadders[i].isActive) {
					if (manager == null) {
						manager = new XElement(_LadderManager);
					}

					XElement element = new XElement(_Ladder);
					element.SetAttributeValue(_X, m_AllLadders[i].position.x);
					element.SetAttributeValue(_Y, m_AllLadders[i].position.y);
					manager.Add(element);
				}
			}

			if (manager != null) {
				saveTarget.Add(manager);
			}
		}

		void Load(XElement loadTarget) {
			if (loadTarget == null) {
				return;
			}

			// Collects Ladder elements from every descendant, not only from children of a
			// LadderManager element.
			XElement[] ladders = loadTarget.Descendants()
				.Where(el => el.Name == _Ladder)
				.ToArray();

			// Each entry claims the first inactive ladder and relies on Setup making it active, as
			// CreateLadders' summary states, so the next entry finds another. Entries with a
			// missing or non-integer X or Y, or with no free ladder, are skipped, but every entry
			// is removed from the loaded XML.
			for (int i = 0; i < ladders.Length; ++i) {
				Ladder ladder = null;
				for (int j = 0; j < m_AllLadders.Length; ++j) {
					if (!m_AllLadders[j].isActive) {
						ladder = m_AllLadders[j];
						break;
					}
				}
				int x, y;

				if (ladder
					&& ladders[i].Attribute(_X) != null
					&& int.TryParse(ladders[i].Attribute(_X).Value, out x)
					&& ladders[i].Attribute(_Y) != null
					&& int.TryParse(ladders[i].Attribute(_Y).Value, out y))
				{
					ladder.Setup(new IntVector2(x, y), GetObjective(x, y));
				}

				ladders[i].Remove();
			}
		}

		#endregion Save/Load

		/// <summary>
		/// Returns the objective of the first zone whose rectangle contains the tile, else the
		/// default, which stays null if none was assigned.
		/// </summary>
		private AI.Objective GetObjective(int x, int y) {
			for (int i = 0; i < m_Zones.Length; ++i) {
				if (m_Zones[i].zone.Contains(x, y)) {
					return m_Zones[i].objective;
				}
			}
			return m_DefaultObjective;
		}
	}
}
