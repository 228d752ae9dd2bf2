using System.Collections.Generic;
using Echoes.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
	/// <summary>
	/// The world-space combat canvas: the confirm buttons that carry out the current unit's move and
	/// attack, predicted damage numbers, and popups that float up over units.
	/// </summary>
	public class UnitUI : MonoBehaviour
	{
		static UnitUI _Instance = null;
		public static UnitUI instance
		{
			get { return _Instance ?? (_Instance = FindObjectOfType<UnitUI>()); }
		}

		/// <summary>
		/// [SerializeField] Confirms the chosen move tile.
		/// </summary>
		[SerializeField] WorldSpaceButton m_ConfirmMove;
		/// <summary>
		/// [SerializeField] Inactive template of an attack button, one over each target; its child
		/// Text (with ConfirmAttackText) shows the predicted damage.
		/// </summary>
		[SerializeField] WorldSpaceButton m_AttackButton;
		/// <summary>
		/// [SerializeField] Inactive template of a predicted damage number, such as denial on a path.
		/// </summary>
		[SerializeField] Text m_DamageIcon;
		/// <summary>
		/// [SerializeField] Inactive popup templates, each with a FloatUp; the rank-up one keeps its
		/// own text.
		/// </summary>
		[SerializeField] Text m_HealthPopup, m_CritPopup, m_GuardPopup, m_WillpowerPopup, m_GuardRegenPopup, m_RankUpPopup;
		/// <summary>
		/// [SerializeField] Where a popup starts above its unit; a second popup of a hit sits one
		/// offset higher.
		/// </summary>
		[SerializeField] Vector3 m_PopupOffset = new Vector3(0f, 0.5f, 0f);
		[SerializeField] float m_PopupTime = 1.5f;

		List<GameObject> m_Shown = new List<GameObject>();
		List<GameObject> m_Popups = new List<GameObject>();
		List<float> m_PopupTimes = new List<float>();

		void Awake()
		{
			m_ConfirmMove.OnClick += PlayerInteraction.MoveCurrentUnit;
			m_ConfirmMove.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			_Instance = null;
		}

		void Update()
		{
			// While combat is suspended this canvas is inactive, so its popups wait with it.
			for (int i = m_Popups.Count - 1; i >= 0; i--)
			{
				m_PopupTimes[i] -= Time.deltaTime;
				if (m_PopupTimes[i] <= 0f)
				{
					Destroy(m_Popups[i]);
					m_Popups.RemoveAt(i);
					m_PopupTimes.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Hides the buttons and predicted numbers; popups run out on their own.
		/// </summary>
		public void Hide()
		{
			m_ConfirmMove.gameObject.SetActive(false);
			for (int i = 0; i < m_Shown.Count; i++)
			{
				Destroy(m_Shown[i]);
			}
			m_Shown.Clear();
		}

		public void ShowConfirmMove(Vector2 position)
		{
			m_ConfirmMove.transform.position = position;
			m_ConfirmMove.gameObject.SetActive(true);
		}

		/// <summary>
		/// Every attack button attacks all the current unit's targets.
		/// </summary>
		public void ShowAttackButton(int damage, Vector2 position)
		{
			WorldSpaceButton button = Instantiate(m_AttackButton);
			button.OnClick += PlayerInteraction.CurrentUnitAttack;
			Show(button.gameObject, position);
			button.GetComponentInChildren<Text>().text = damage.ToString();
		}

		public void ShowDamageIcon(int damage, Vector2 position)
		{
			Text icon = Instantiate(m_DamageIcon);
			icon.text = damage.ToString();
			Show(icon.gameObject, position);
		}

		/// <summary>
		/// Guard damage shows first and health damage above it; a hit the guard stops wholly shows
		/// no health number.
		/// </summary>
		public void ShowDamage(UnitManager defender, int healthDamage, int guardDamage, bool crit)
		{
			Vector3 position = defender.transform.position + m_PopupOffset;
			if (guardDamage > 0)
			{
				Popup(m_GuardPopup, guardDamage.ToString(), position).SetActive(true);
				position += m_PopupOffset;
			}
			if (healthDamage > 0 || guardDamage == 0)
			{
				Popup(crit ? m_CritPopup : m_HealthPopup, healthDamage.ToString(), position).SetActive(true);
			}
		}

		public void ShowWillpowerChange(UnitManager unit, int change)
		{
			Popup(m_WillpowerPopup, (change > 0 ? "+" : string.Empty) + change, unit.transform.position + m_PopupOffset).SetActive(true);
		}

		/// <summary>
		/// Returned inactive; it rises once the caller activates it.
		/// </summary>
		public GameObject ShowGuardRegen(int amount, UnitManager unit)
		{
			return Popup(m_GuardRegenPopup, "+" + amount, unit.transform.position + m_PopupOffset);
		}

		public void ShowRankUpText(Vector3 position)
		{
			Popup(m_RankUpPopup, m_RankUpPopup.text, position).SetActive(true);
		}

		void Show(GameObject shown, Vector2 position)
		{
			shown.transform.SetParent(transform, true);
			shown.transform.position = position;
			shown.SetActive(true);
			m_Shown.Add(shown);
		}

		GameObject Popup(Text template, string text, Vector3 position)
		{
			Text popup = Instantiate(template);
			popup.text = text;
			popup.transform.SetParent(transform, true);
			popup.transform.position = position;
			popup.GetComponent<FloatUp>().floatUp = true;
			m_Popups.Add(popup.gameObject);
			m_PopupTimes.Add(m_PopupTime);
			return popup.gameObject;
		}
	}
}
