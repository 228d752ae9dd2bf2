/*
 * Tints the attached sprite renderer with the scene's sprite color on Awake, in edit mode too, and
 * keeps the renderer's own alpha.
 */
using UnityEngine;

namespace Echoes {
    [ExecuteInEditMode]
    [RequireComponent (typeof (SpriteRenderer))]
    public class SpriteColorSetter : MonoBehaviour
    {
        void Awake () {
            if (SceneSettings.instance) {
                Color c = SceneSettings.spriteColor;
                c.a = GetComponent<SpriteRenderer>().color.a;
                GetComponent<SpriteRenderer>().color = c;
            }
        }
    }
}
