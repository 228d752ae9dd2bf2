/*
 * Plays the map sequence shown between levels, as a single coroutine started in Start. It raises
 * OnStartMapSequence and fades a black overlay out while the music, camera pan and animator run.
 * Part way through the fade it asks LevelLoader to preload the next level. It then holds the map
 * for m_MapDuration, fades back to black and waits for loading to finish. Only then does it clear
 * inProgress, raise OnEndMapSequence and advance to the loaded level. Extra copies destroy
 * themselves in Awake.
 */
using Echoes.AudioTools;
using Echoes.CameraTools;

using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

namespace Echoes.GameManagement
{
    public class MapLevelAdvancer : MonoBehaviour
    {
        #region VARIABLES

        // SET WHEN THE PROGRESSION SEQUENCE STARTS
        public static event Action OnStartMapSequence;

        public static event Action OnEndMapSequence;

        private const float _FadeInTime = 1.5f;
        private const float _FadeOutTime = 3f;

        private const float _StartTime = 0.5f;

        [SerializeField]
        private Image m_BlackOverlay;

        [SerializeField]
        private MusicSource m_Music;

        [SerializeField]
        private Animator m_Animator;

        [SerializeField]
        private float m_MapDuration = 10f;

        [SerializeField]
        private bool m_AnimateWhileFadingIn;

        [SerializeField]
        private bool m_InProgress;

        private static MapLevelAdvancer _Instance = null;
        public static bool inProgress
        {
            get
            {
                // False when there is no live instance, using Unity's object truth test.
                return _Instance && _Instance.m_InProgress;
            }
        }

        #endregion

        private void Awake()
        {
            if (_Instance && _Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _Instance = this;

            // The overlay starts enabled so the scene opens black, and the animator stays off
            // until the coroutine switches it on.
            m_BlackOverlay.enabled = true;
            m_Animator.enabled = false;
        }

        private void Start()
        {
            StartCoroutine(RunMapEvents());
        }

        private void OnDestroy()
        {
            // Runs for destroyed duplicates too, so only the instance itself clears the reference.
            if (_Instance == this)
                _Instance = null;
        }

        private IEnumerator RunMapEvents()
        {
            if (OnStartMapSequence != null)
                OnStartMapSequence();

            if (SaveLoadIcons.instance)
                SaveLoadIcons.instance.HideLoadingScreen();

            m_InProgress = true;
            m_Music.Play();

            MapCameraPan pan = null;
            if (pan = GetComponent<MapCameraPan>())
                pan.StartPan();

            if (m_AnimateWhileFadingIn)
                m_Animator.enabled = true;

            float currentTime = 0f;
            // Both loops share one clock. At _StartTime of 0.5 s the lerp factor is 0.5 / 1.5,
            // about a third, and the second loop finishes the fade at 1.5 s. Color.Lerp clamps the
            // factor, so any overshoot leaves the overlay clear.
            while(currentTime <= _StartTime)
            {
                currentTime += Time.deltaTime;
                m_BlackOverlay.color = Color.Lerp(Color.black, Color.clear, currentTime / _FadeInTime);

                yield return null;
            }

            if (LevelLoader.instance)
                LevelLoader.instance.PreloadNextLevel();

            if (!m_AnimateWhileFadingIn)
                m_Animator.enabled = true;

            while (currentTime <= _FadeInTime)
            {
                currentTime += Time.deltaTime;
                m_BlackOverlay.color = Color.Lerp(Color.black, Color.clear, currentTime / _FadeInTime);

                yield return null;
            }

            // With the default 10 s duration, the hold is 8.5 s when the animator started after
            // the preload, and the full 10 s when it started with the fade.
            yield return new WaitForSeconds(m_MapDuration - (m_AnimateWhileFadingIn ? 0f : _FadeInTime));

            m_Music.FadeOutOverTime(_FadeOutTime);

            currentTime = 0f;
            while (currentTime <= _FadeOutTime)
            {
                currentTime += Time.deltaTime;
                m_BlackOverlay.color = Color.Lerp(Color.clear, Color.black, currentTime / _FadeOutTime);

                yield return null;
            }

            if (SaveLoadIcons.instance && LevelLoader.instance && LevelLoader.instance.loading)
                SaveLoadIcons.instance.ShowLoadingIcon();

            while (LevelLoader.instance && LevelLoader.instance.loading)
                yield return null;

            m_InProgress = false;
            
            if (OnEndMapSequence != null)
                OnEndMapSequence();

            if (LevelLoader.instance)
                LevelLoader.instance.AdvanceToLoadedLevel();
        }
    }
}
