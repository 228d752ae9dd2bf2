/*
 * An objective panel that can toggle only while combat or deployment is running and the fader is
 * idle, kept as a single scene-wide instance.
 */
namespace Echoes
{
    public class CombatObjectivePanel : ObjectivePanel
    {
        protected override bool canToggle
        {
            get { return isActiveAndEnabled && (CombatManager.inCombat || Deployment.inDeployment) && Fader.instance.idle; }
        }

        private static CombatObjectivePanel _Instance = null;

        public static CombatObjectivePanel instance
        {
            // When no instance has registered yet, this searches the scene for one, and it yields
            // null if there is none.
            get { return _Instance ?? (_Instance = UnityEngine.Object.FindObjectOfType<CombatObjectivePanel>()); }
        }

        private void Awake()
        {
            //Singleton pattern :D
            if (_Instance == null) _Instance = this;
            else if (_Instance != this)
            {
                // Destroy(this) removes only this component, not its GameObject, and the return
                // skips Setup for the duplicate.
                Destroy(this);
                return;
            }
            
            if (!m_Setup)
            {
                Setup();
            }
        }

        private void OnDestroy()
        {
            if (_Instance == this)
            {
                _Instance = null;
            }
        }
    }
}
