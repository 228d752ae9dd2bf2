/*
 * Letterboxes the attached camera to a centred 16:9 viewport no larger than 1920×1080 pixels,
 * computing it at Awake and again after every resolution change announced by VideoSettings.
 */
using UnityEngine;
using System.Collections;
using Echoes.GameManagement;

namespace Echoes.CameraTools
{
    public class CameraScaler : MonoBehaviour
    {
        const float _HDX = 1920;
        const float _HDY = 1080;
        const float _AspectRatio = 16f / 9f;

        Camera m_Camera;

        void Awake()
        {
            m_Camera = GetComponent<Camera>();
            VideoSettings.OnSetResolution += SetScreenDimensions;
            SetScreenDimensions();
        }

        void SetScreenDimensions()
        {
            StartCoroutine(UpdateAfterDelay());
        }

        /// <summary>
        /// Waits one frame before measuring, then resets the viewport to full screen so pixelRect
        /// reports the whole window.
        /// </summary>
        IEnumerator UpdateAfterDelay()
        {
            yield return null;
            m_Camera.rect = new Rect(0, 0, 1, 1);
            Rect dimensions = m_Camera.pixelRect;
            Rect refDims = dimensions;

            // Caps the size first, then trims the longer side to 16:9; on a 1280×1024 window the
            // height becomes 720 and y becomes 152, centring the bars.
            if (dimensions.width > _HDX)
            {
                dimensions.width = _HDX;
                dimensions.x = (refDims.width - dimensions.width) / 2;
            }
            if (dimensions.height > _HDY)
            {
                dimensions.height = _HDY;
                dimensions.y = (refDims.height - dimensions.height) / 2;
            }
            if (dimensions.width / dimensions.height > _AspectRatio)
            {
                dimensions.width = dimensions.height * _AspectRatio;
                dimensions.x = (refDims.width - dimensions.width) / 2;
            }
            else if (dimensions.width / dimensions.height < _AspectRatio)
            {
                dimensions.height = dimensions.width / _AspectRatio;
                dimensions.y = (refDims.height - dimensions.height) / 2;
            }

            m_Camera.pixelRect = dimensions;
        }
        void OnDestroy()
        {
            VideoSettings.OnSetResolution -= SetScreenDimensions;
        }
    }
}
