/*
 * Puts the canvas in camera space on the main camera and keeps its scale factor from going above
 * 1.
 */
using System;
using UnityEngine;

namespace Echoes
{
    public class ManualCanvasScaler : MonoBehaviour
    {
        private Canvas m_Canvas;

        private void Awake()
        {
            m_Canvas = GetComponent<Canvas>();

            m_Canvas.renderMode = RenderMode.ScreenSpaceCamera;
            m_Canvas.worldCamera = Camera.main;
            m_Canvas.planeDistance = 1;
        }

        private void LateUpdate()
        {
            m_Canvas.scaleFactor = Math.Min(m_Canvas.scaleFactor, 1.0f);
        }

        private void OnLevelWasLoaded(int level)
        {
            // Camera.main can change with each loaded scene, so the canvas is bound to the new
            // camera.
            m_Canvas.worldCamera = Camera.main;
        }
    }
}
