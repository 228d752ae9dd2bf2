/*
 * Passes a message to the defeat screen controller when one exists. It finishes either way, so a
 * missing controller is simply skipped.
 */
using Echoes.GameManagement;

namespace Echoes.Triggers
{
    public class SetDefeatScreenText : BaseTrigger
    {
        [UnityEngine.SerializeField]
        private string m_DefeatMessage = string.Empty;

        public override void Activate()
        {
            if (DefeatScreenController.instance)
            {
                DefeatScreenController.instance.SetDefeatText(m_DefeatMessage);
            }

            Finish();
        }
    }
}
