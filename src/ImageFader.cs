/*
 * Fades a UI graphic and its outline to transparent together, then destroys the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
    public class ImageFader : MonoBehaviour
    {
        [SerializeField]
        private Graphic currentImage;
        [SerializeField]
        private Outline outline;
        [SerializeField]
        private float maxFadeTime = 80;

        public void Fade()
        {
            // Coroutines cannot start on an inactive object, so an inactive fader is destroyed at
            // once.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(FadeOverTime());
            }

            else
            {
                Destroy(gameObject);
            }
        }

        private IEnumerator FadeOverTime()
        {
            // The fade counts frames, not seconds. With the default of 80, alpha (colour index 3)
            // drops by 1/80 each frame and reaches 0 on the 81st frame, whatever the frame rate.
            float f = maxFadeTime;
            while (f >= 0)
            {
                Color tempColor = outline.effectColor;
                tempColor[3] = f / maxFadeTime;
                outline.effectColor = tempColor;

                tempColor = currentImage.color;
                tempColor[3] = f / maxFadeTime;

                currentImage.color = tempColor;

                yield return null;
                f -= 1;
            }

            Destroy(gameObject);
        }
    }
}
