/*
 * Empty component with no fields or methods.
 */
namespace Echoes
{
	public class UnitShieldSprite : UnityEngine.MonoBehaviour
	{

	}
}
