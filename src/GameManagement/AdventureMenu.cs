/*
 * Runs the adventure HUD's help and menu buttons and the help overlay. Awake subscribes to the
 * `Tahira` player-control events so that the HUD graphics fade in when control starts and fade out
 * when it ends. Update reads keys only while the player has control and no tutorial-or-higher
 * button layer is blocked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Echoes.Units;
using UnityEngine.UI;

namespace Echoes.GameManagement
{
	public class AdventureMenu : MonoBehaviour 
	{
		const float _FadeTime = 0.1f;

		[SerializeField]
		TransparencyButton m_HelpButton;
		[SerializeField]
		TransparencyButton m_MenuButton;
		[SerializeField]
		GameObject m_HelpOverlay;
		/// <summary>
		/// Graphics whose alpha is faded together; their RGB values are never changed.
		/// </summary>
		[SerializeField]
		Graphic[] m_Graphics = new Graphic[0];

		/// <summary>
		/// Handle of the running fade. Stored so a new show or hide can stop it first, and cleared
		/// when a fade completes.
		/// </summary>
		Coroutine m_FadeCoroutine;

		// Use this for initialization
		void Awake () 
		{
			if(Tahira.instance)
			{
				Tahira.instance.OnPlayerControlStart += ShowUI;
				Tahira.instance.OnPlayerControlEnd += HideUI;
			}
		}

		void Start()
		{
			m_MenuButton.OnClick += ToggleAdventureMenu;
			m_HelpButton.OnClick += EnableHelpOverlay;

			// Without player control the graphics are made invisible at once, so the HUD first
			// appears through `ShowUI`.
			if(!Tahira.instance || !Tahira.instance.playerControl)
			{
				for(int i = 0; i < m_Graphics.Length; i++)
				{
					Color c = m_Graphics[i].color;
					c.a = 0;
					m_Graphics[i].color = c;
				}
			}
		}

		/// <summary>
		/// Does nothing while this object is inactive. Otherwise it stops Tahira, shows the
		/// overlay, and disables the help button so it cannot fire again while the overlay is open.
		/// </summary>
		void EnableHelpOverlay()
		{
			if(!gameObject.activeInHierarchy)
			{
				return;
			}
			Tahira.instance.TahiraStop();
			m_HelpOverlay.SetActive(true);
			m_HelpButton.enabled = false;
		}

		void ToggleAdventureMenu()
		{
			InGameMenu.instance.OpenStoryMenu();
		}
		
		void Update()
		{
			// Ignores keys while a tutorial or higher layer is blocking, so the overlay does not
			// react under another menu.
			if(TransparencyButton.highestBlockedLayer >= TransparencyButton.Layer.TutorialLayer)
			{
				return;
			}
			if(!Tahira.instance || !Tahira.instance.playerControl)
			{
				return;
			}

			// While the overlay is open, a left click, right click or Help key-up closes it. While
			// it is closed, only Help opens it. The else-if stops one key-up from both closing and
			// reopening it in the same frame.
			if(m_HelpOverlay.activeSelf && Inputs.KeyUp(Inputs.Key.LeftClick, Inputs.Key.RightClick, Inputs.Key.Help))
			{
				Inputs.EatKeys();
				m_HelpOverlay.SetActive(false);
				m_HelpButton.enabled = true;
			}
			else if(!m_HelpOverlay.activeSelf && Inputs.KeyUp(Inputs.Key.Help))
			{
				Inputs.EatKeys();
				EnableHelpOverlay();
			}
		}

		void HideUI()
		{
			if(m_FadeCoroutine != null)
			{
				StopCoroutine(m_FadeCoroutine);
			}
			m_FadeCoroutine = StartCoroutine(FadeAllGraphics(false));
		}
		void ShowUI()
		{
			if(m_FadeCoroutine != null)
			{
				StopCoroutine(m_FadeCoroutine);
			}
			m_FadeCoroutine = StartCoroutine(FadeAllGraphics(true));
		}

		/// <summary>
		/// Alpha always starts from 0 or 1, not from the current value, so reversing mid-fade
		/// jumps. `Mathf.Lerp` clamps the ratio: with `deltaTime` 0.05, the alpha steps 0.5 and
		/// then 1.0.
		/// </summary>
		IEnumerator FadeAllGraphics(bool fadeIn)
		{
			float time = 0;
			while(time < _FadeTime)
			{
				time += Time.deltaTime;
				float alpha = Mathf.Lerp(fadeIn? 0: 1, fadeIn? 1: 0, time / _FadeTime);
				for(int i = 0; i < m_Graphics.Length; i++)
				{
					Color c = m_Graphics[i].color;
					c.a = alpha;
					m_Graphics[i].color = c;
				}
				yield return null;
			}
			m_FadeCoroutine = null;
		}
	}
}
