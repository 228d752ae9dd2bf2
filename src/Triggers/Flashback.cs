/*
 * Plays a flashback cutscene. It stops the player, flashes the screen white and crossfades the
 * ambient soundscape into the flashback one. When the fade ends, it swaps scene objects, moves the
 * camera and starts a conversation. When that conversation ends, it fades again, crossfades the
 * audio back, restores the objects and points the camera at the player. It then returns control
 * and finishes. Each step is a handler on a Fader or StoryManager event that unsubscribes itself
 * first, so every step runs once per activation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Echoes.Triggers;
using Echoes.AudioTools;
using Echoes.Units;
using Echoes.CameraTools;

namespace Echoes.Triggers
{
    public class Flashback : BaseTrigger
    {
        [SerializeField] private int m_ConversationIndex = -1;
        [SerializeField] private Vector2 m_CameraPosition = Vector2.zero;

        [SerializeField] private GameObject[] m_FlashbackObjects = new GameObject[0];
        [SerializeField] private GameObject[] m_ObjectsToHide = new GameObject[0];

        [SerializeField] private AudioSource2D m_AmbientSoundscape;
        [SerializeField] private AudioSource2D m_FlashbackSoundscape;

        [SerializeField] private AudioSource2D m_FlashbackEffect;
        [SerializeField] private AudioSource2D m_EndFlashbackEffect;

        private StoryManager m_Story;
        private Tahira m_Tahira;
        private StoryCamera m_Camera;

        /// <summary>
        /// Flashback objects are hidden whenever a level loads and shown only while the flashback
        /// is running.
        /// </summary>
        private void OnLevelWasLoaded()
        {
            for(int i = 0; i < m_FlashbackObjects.Length; ++i)
                m_FlashbackObjects[i].SetActive(false);
        }

        public override void Activate()
        {
            m_Tahira = Tahira.instance;
            m_Tahira.TahiraStop();
            m_Tahira.DisablePlayerControl();
            
            m_Story = StoryManager.instance;

            // The fader is switched to white for the transition; EndFlashback sets it back to
            // black.
            Fader.instance.SetColor(Color.white);
            Fader.instance.FadeSceneOutThenIn(0.0f, 0.5f);

            m_FlashbackEffect.Play();
            StartCoroutine(AudioFade(m_AmbientSoundscape, 1.0f, 0.0f, 1.0f));
            StartCoroutine(AudioFade(m_FlashbackSoundscape, 0.0f, 1.0f, 1.0f));

            // The scene swap waits for the fade's OnFadeInEnd event instead of happening while the
            // screen is still visible.
            Fader.instance.OnFadeInEnd += ActivateFlashbackObjects;
        }

        private void ActivateFlashbackObjects()
        {
            Fader.instance.OnFadeInEnd -= ActivateFlashbackObjects;

            // The camera is cached here because HideFlashbackObjects reuses it to jump back to the
            // player.
            m_Camera = StoryCamera.instance;

            for(int i = 0; i < m_FlashbackObjects.Length; ++i)
                m_FlashbackObjects[i].SetActive(true);

            for(int i = 0; i < m_ObjectsToHide.Length; ++i)
                m_ObjectsToHide[i].SetActive(false);

            m_Camera.Jump(m_CameraPosition);

            // The conversation starts after a one-second delay, and its end event drives the
            // return from the flashback.
            StartCoroutine(m_Story.StartConversationAfterDelay(1f, m_ConversationIndex));
            m_Story.OnEndConversation += EndFlashbackConversation;
        }

        private void EndFlashbackConversation()
        {
            m_Story.OnEndConversation -= EndFlashbackConversation;
            Fader.instance.FadeSceneOutThenIn(0.0f, 0.5f);

            m_EndFlashbackEffect.Play();
            StartCoroutine(AudioFade(m_AmbientSoundscape, 0.0f, 1.0f, 1.0f));
            StartCoroutine(AudioFade(m_FlashbackSoundscape, 1.0f, 0.0f, 1.0f));

            Fader.instance.OnFadeInEnd += HideFlashbackObjects;
            Fader.instance.OnFadeOutEnd += EndFlashback;
        }

        private void HideFlashbackObjects()
        {
            Fader.instance.OnFadeInEnd -= HideFlashbackObjects;

            for(int i = 0; i < m_FlashbackObjects.Length; ++i)
                m_FlashbackObjects[i].SetActive(false);

            for(int i = 0; i < m_ObjectsToHide.Length; ++i)
                m_ObjectsToHide[i].SetActive(true);

            m_Camera.Jump(m_Tahira.transform.position);
        }

        private void EndFlashback()
        {
            Fader.instance.OnFadeOutEnd -= EndFlashback;
            Fader.instance.SetColor(Color.black);
            
            m_Tahira.EnablePlayerControl();

            Finish();
        }

        /// <summary>
        /// Counts currentTime down from time to zero and lerps from end toward start by the
        /// remaining fraction, so the volume moves from start to end. Example: start 1, end 0, time
        /// 1 gives a volume of 0.75 after 0.25 s. Mathf.Lerp clamps, so an overshooting last frame
        /// lands on end; a time of 0 skips the loop and leaves the volume unchanged.
        /// </summary>
        private IEnumerator AudioFade(AudioSource2D source, float start, float end, float time, float delay = 0)
        {
            if(delay > 0) yield return new WaitForSeconds(delay);

            float currentTime = time;

            while(currentTime > 0f)
            {
                currentTime -= Time.deltaTime;

                source.volume = Mathf.Lerp(end, start, currentTime/time);

                yield return null;
            }
        }
    }
}
