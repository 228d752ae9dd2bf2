/*
 * Tells the defeat screen controller to show the defeat screen, then finishes.
 */
using Echoes.GameManagement;

namespace Echoes.Triggers
{
    public class ShowDefeatScreen : BaseTrigger
    {
        public override void Activate()
        {
            DefeatScreenController.instance.SetDefeatScreen();
            Finish();
        }
    }
}
