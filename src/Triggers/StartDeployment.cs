/*
 * Starts the deployment phase through the deployment singleton, then finishes.
 */
namespace Echoes.Triggers
{
    public class StartDeployment : BaseTrigger
    {
        public override void Activate()
        {
            Deployment.instance.StartDeployment();
            Finish();
        }
    }
}
