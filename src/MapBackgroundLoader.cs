/*
 * An empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace Echoes
{
    public class MapBackgroundLoader : MonoBehaviour
    {
    }
}
