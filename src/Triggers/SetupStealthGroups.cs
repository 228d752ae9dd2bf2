/*
 * Calls Setup on each configured stealth group in array order, skipping a null array or null
 * entries, and then finishes.
 */
using Echoes.Stealth;

namespace Echoes.Triggers
{
    public class SetupStealthGroups : BaseTrigger
    {
        [UnityEngine.SerializeField]
        private StealthGroup[] m_Tiles;

        public override void Activate()
        {
            if (m_Tiles != null)
            {
                for (int index = 0; index < m_Tiles.Length; ++index)
                {
                    if (m_Tiles[index] != null)
                    {
                        m_Tiles[index].Setup();
                    }
                }
            }

            Finish();
        }
	}
}
