/*
 * Swaps the animator type on the listed units and on any unit standing on the listed tiles. Awake
 * registers RequestBundle so the new animator is requested when asset bundles start loading.
 * RequestBundle unsubscribes itself, so the request is made once, and OnDestroy removes the
 * handler if loading never started.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class ChangeUnitAnimator : BaseTrigger
	{
		[SerializeField] private UnitManager[] 				m_Units;
		[SerializeField] private IntVector2[]				m_Tiles;
		[SerializeField] private UnitManager.UnitType		m_NewAnimator;
		[SerializeField] private UnitManager.UnitType		m_OldAnimator;

		void Awake()
		{
			AssetBundleLoader.OnStartLoadingBundles += RequestBundle;
		}
		void OnDestroy()
		{
			AssetBundleLoader.OnStartLoadingBundles -= RequestBundle;
		}

		void RequestBundle()
		{
			AssetBundleLoader.instance.RequestAnimator (null, m_NewAnimator.ToString (), true);
			AssetBundleLoader.OnStartLoadingBundles -= RequestBundle;
		}

		public override void Activate()
		{
			for (int i = 0; i < m_Units.Length; i++)
			{
				m_Units[i].ForceToIdleState();
				m_Units[i].ChangeAnimators( m_NewAnimator, m_OldAnimator );
				// Reapplies the unit's current facing after the swap, so the new animator starts
				// in the direction the unit already faced.
				m_Units[i].movement.FaceDirection (m_Units[i].movement.facing);
			}

			for (int i = 0; i < m_Tiles.Length; i++)
			{
				// Units found by tile only get the animator swap, without the idle reset or the
				// facing refresh.
				UnitManager unit = Grid.instance.GetUnit( m_Tiles[i] );
				
				if (unit)
				{
					unit.ChangeAnimators( m_NewAnimator, m_OldAnimator );
				}
			}

			Finish();
		}
	}
}
