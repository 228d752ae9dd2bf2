using System;
using System.Collections.Generic;
using Echoes.AudioTools;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{	
	/// <summary>
	/// Polls hover and click each frame through TransparencyCheck. The base check always fails, so
	/// a plain TransparencyButton reacts only to hotkeys.
	/// </summary>
	[RequireComponent(typeof(Graphic))]
	public class TransparencyButton : MonoBehaviour
	{
		/// <summary>
		/// Order matters: a button is blocked when its layer is less than or equal to the highest
		/// blocked layer, so higher values sit on top.
		/// </summary>
		public enum Layer
		{
			None = 0,
			GameLayer,
			WorldUILayer,
			ScreenUILayer,
			TutorialLayer,
			InGameMenuLayer,
			InGameConfirmLayer,
			OptionsMenuLayer,
			OptionsConfirmLayer
		}

		public System.Action OnClick;

		public System.Action<int> OnClickInt;

		public System.Action<bool> OnHoverChange; //bool onHover; hover = true, unhover = false

        public System.Action<bool> OnActiveChange; //bool onActive; active = true, inactive = false

        public System.Action<bool, int> OnHoverChangeInt; //bool onHover, int buttonInt; hover = true, unhover = false

        public System.Action<bool,int> OnActiveChangeInt; //bool onActive, int buttonInt; active = true, inactive = false

		[SerializeField]
		protected int m_ClickInt = 0; // used to pass on data

        [SerializeField]
        private Sprite hoverGraphic = null;

        [SerializeField]
        private Sprite inactiveGraphic = null;

        [SerializeField]
		private AudioSource2D m_HoverAudio = null;

		[SerializeField]
		private AudioSource2D m_ClickAudio = null;

		[SerializeField]
		private AudioSource2D m_AltClickAudio = null;

		[SerializeField]
        private Inputs.Key m_Hotkey = Inputs.Key.None;

		[SerializeField]
		private Inputs.Key m_AltHotkey = Inputs.Key.None;

		protected Image m_Image;

		protected Sprite m_MainGraphic;

		protected bool m_Hovering = false;

		protected bool m_KeyDown = false;

		[SerializeField]
		protected float m_AlphaThreshold = 0.01f; //How opaque should the sprite pixels be until it registers? Lower if the sprite has a lot of transparent pixels.

		/// <summary>
		/// Each blocker object holds one layer, and _HighestBlockedLayer caches the maximum across
		/// all of them.
		/// </summary>
		private static Dictionary<object, Layer> _BlockingObjects = new Dictionary<object, Layer>();

		private static Layer _HighestBlockedLayer = Layer.None;

		public static Layer highestBlockedLayer
		{
			get { return _HighestBlockedLayer;}
		}

		[SerializeField]
		private Layer m_Layer = Layer.GameLayer;

		protected bool m_CanClick = true;

		public Graphic graphic
        {
            get
            {
                return m_Image ?? GetComponent<Graphic>();
            }
        }

		public bool hovering
		{
			get
			{
				return m_Hovering && isActiveAndEnabled;
			}
		}

        public bool canClick
        {
            get
            {
                return m_CanClick;
            }
        }

		public Layer layer
		{
			get { return m_Layer; }
		}

		/// <summary>
		/// A blocker's layer can only rise. Re-adding at an equal or lower layer is ignored, so
		/// adding A at InGameMenuLayer and then at TutorialLayer keeps InGameMenuLayer.
		/// </summary>
		public static void AddBlocker(object blocker, Layer layer)
		{
			if (_BlockingObjects.ContainsKey(blocker) && layer <= _BlockingObjects[blocker])
				return;
			
			if (_BlockingObjects.ContainsKey(blocker))
				_BlockingObjects[blocker] = layer;
			else
				_BlockingObjects.Add(blocker, layer);

			if (layer > _HighestBlockedLayer)
				_HighestBlockedLayer = layer;
		}

		/// <summary>
		/// Unknown blockers are ignored. If another blocker still holds the removed layer, the
		/// maximum cannot have changed, so the loop returns early. With no blockers left the result
		/// is None.
		/// </summary>
		public static void RemoveBlocker(object blocker)
		{
			if (!_BlockingObjects.ContainsKey(blocker))
				return;

			Layer cleared = _BlockingObjects[blocker];
			_BlockingObjects.Remove(blocker);

			Layer next = Layer.None;
			foreach (KeyValuePair<object, Layer> pair in _BlockingObjects)
			{
				if (pair.Value == cleared)
					return;
				else if (pair.Value > next)
					next = pair.Value;
			}

			_HighestBlockedLayer = next;
		}

		/// <summary>
		/// Drops every blocker, whoever added it.
		/// </summary>
		public static void ClearBlockers()
		{
			_BlockingObjects.Clear();
			_HighestBlockedLayer = Layer.None;
		}

		private void Awake()
		{
			m_Image = GetComponent<Image>();

			if (m_Image != null && m_MainGraphic == null)
			{
				m_MainGraphic = m_Image.sprite; //The image the button starts out with is the main graphic
			}
		}

		/// <summary>
		/// While blocked the button drops its hover and ignores all input, hotkeys included.
		/// </summary>
		private void Update()
		{
			//Blocked
			if (m_Layer <= _HighestBlockedLayer)
			{
				if (m_Hovering)
				{
					SwitchHover(false);
				}

				return;
			}

			//Not blocked
            bool hit = TransparencyCheck();

            //Instant keydown 
            if (m_CanClick && Inputs.KeyDown(Inputs.Key.LeftClick) && hit)
            {
                m_KeyDown = true;
            }
			
            if (m_CanClick)
			{
				//Instant keyup and click / EITHER Click Up first or Button Hot key first
                if ((Inputs.KeyUp(Inputs.Key.LeftClick) && hit && m_KeyDown) || Inputs.KeyUp(m_Hotkey, m_AltHotkey)) //When the mouse is down inside of the button and is not released until hovering over the button, fire the button's action
                {
                    //Raise the flag because some button or logic invocation requires removal of a blocker when it's clicked
                    Inputs.EatKeys();

                    if (OnClick != null)
                        OnClick();

					if (OnClickInt != null)
						OnClickInt(m_ClickInt);

					if (m_ClickAudio)
					{
						if (m_ClickAudio.isPlaying)
						{
							m_ClickAudio.Restart();
						}
						else
						{
							m_ClickAudio.Play();
						}

						// With an alt source set, the two sources swap after each click, so clicks
						// alternate between them. The alt source never plays while m_ClickAudio is
						// unset.
						if (m_AltClickAudio)
						{
							AudioSource2D temp = m_AltClickAudio;
							m_AltClickAudio = m_ClickAudio;
							m_ClickAudio = temp;
						}
					}

                    m_KeyDown = false;

                    // The return skips the hover update for this frame.
                    return;
                }
	
			}

			// Releasing outside the button cancels the pending press.
			if (Inputs.KeyUp(Inputs.Key.LeftClick) && m_KeyDown)
				m_KeyDown = false;

			if (hit != m_Hovering)
			{
				SwitchHover(hit);
			}
		}

		/// <summary>
		/// Sprite priority: disabled or unclickable uses the inactive sprite, or main if there is
		/// none. Otherwise a hovered button with a hover sprite uses hover, and everything else
		/// uses main.
		/// </summary>
		public void SetSprite()
        {
            m_Image.sprite = (enabled && m_CanClick) ? (m_Hovering && hoverGraphic ? hoverGraphic : m_MainGraphic) : (inactiveGraphic ?? m_MainGraphic);
        }

        /// <summary>
        /// The order matters: the main sprite is restored, hover end is announced, and then the
        /// inactive sprite overrides. OnActiveChange(false) is always raised.
        /// </summary>
        private void OnDisable()
        {
			//Restore main graphic once hovering is no longer possible
			if (m_Image != null && hoverGraphic != null)
			{
				m_Image.sprite = m_MainGraphic;
			}

			//Restore hovering activity
            if (m_Hovering)
            {
                m_Hovering = false;

                if (OnHoverChange != null)
                    OnHoverChange(m_Hovering);

				if (OnHoverChangeInt != null)
					OnHoverChangeInt(m_Hovering, m_ClickInt);
            }

            //Activate inactive sprite during dormancy
            if (m_Image != null && inactiveGraphic != null)
            {
                m_Image.sprite = inactiveGraphic;
            }		

			//Notify of inactivity
			if (OnActiveChange != null)
				OnActiveChange(false);

			if (OnActiveChangeInt != null)
				OnActiveChangeInt(false, m_ClickInt);
        }

        /// <summary>
        /// Hover is set directly rather than through SwitchHover, so no hover audio plays on
        /// enable.
        /// </summary>
        private void OnEnable()
		{
			//Test whether hovering happened
			m_Hovering = TransparencyCheck();

			//Restore main graphic
			if (m_Image != null)
			{
				m_Image.sprite = m_MainGraphic;
			}

			//Notify hovering to activity now
			if (m_Hovering && OnHoverChange != null)
				OnHoverChange(true);

			if (m_Hovering && OnHoverChangeInt != null)
				OnHoverChangeInt(m_Hovering, m_ClickInt);

            //Immediately set image to hover if it's possible
            if (m_Hovering && hoverGraphic != null && m_CanClick)
				m_Image.sprite = hoverGraphic;

			//Notify of reactivation
            if (OnActiveChange!= null)
                OnActiveChange(true);

			if (OnActiveChangeInt != null)
				OnActiveChangeInt(true, m_ClickInt);
		}
		/// <summary>
		/// Expects exactly main, hover and inactive sprites, in that order. Any other length, or a
		/// missing Image, returns the input and changes nothing. Otherwise it returns the previous
		/// three so the caller can restore them.
		/// </summary>
		public Sprite[] SwitchActiveImages(Sprite[] newImages)
		{
			if (m_MainGraphic == null)
			{
				Awake();
			}

			if (m_Image == null || newImages.Length != 3)
			{
				return newImages;
			}

			Sprite[] swappedOut = new Sprite[3]
			{
				m_MainGraphic,
				hoverGraphic,
				inactiveGraphic
			};

			m_MainGraphic = newImages[0];
			hoverGraphic = newImages[1];
			inactiveGraphic = newImages[2];

			//Restore main graphic
			m_Image.sprite = m_MainGraphic;

			//Immediately set image to hover if it's possible
			if (m_Hovering && hoverGraphic != null && m_CanClick)
			{
				m_Image.sprite = hoverGraphic;
			}

			// The inactive sprite overrides hover and main while the button is disabled or
			// unclickable.
			if (!isActiveAndEnabled || !m_CanClick)
			{
				if (inactiveGraphic != null)
				{
					m_Image.sprite = inactiveGraphic;
				}
			}
			

			return swappedOut;
		}

		public void SetClickInt(int i)
		{
			m_ClickInt = i;
		}

		/// <summary>
		/// The new layer takes effect in the next Update.
		/// </summary>
		public void ChangeLayer(Layer newLayer)
		{
			m_Layer = newLayer;
		}

        /// <summary>
        /// Ignored while the component is disabled, so m_CanClick keeps its old value. The sprite
        /// changes only if a hover or inactive sprite exists.
        /// </summary>
        public void SetCanClick(bool newClickable)
        {
            //Can't set clickable when other values will make this irrelevant, or if nothing changes
            if (newClickable == m_CanClick || !enabled)
                return;

            m_CanClick = newClickable;

            if (m_Image != null)
            {
                //If certain images are null, it doesn't matter
                if (hoverGraphic != null || inactiveGraphic != null)
                {
					//Set sprite to revoke hoverground once unclickability is obtained
					//inactiveGraphic, hovering, main graphic
					m_Image.sprite = (!m_CanClick && inactiveGraphic) ? inactiveGraphic : ((m_Hovering && hoverGraphic) ? hoverGraphic : m_MainGraphic);
				}
            }            
        }

		private void SwitchHover(bool hover)
		{
			m_Hovering = hover;

			if (OnHoverChange != null)
				OnHoverChange(m_Hovering);

			if (OnHoverChangeInt != null)
				OnHoverChangeInt(m_Hovering, m_ClickInt);

			// The sprite swap is skipped while unclickable so the inactive sprite is kept.
			// Callbacks and audio still fire.
			if (m_Image != null && hoverGraphic != null && m_CanClick)
				m_Image.sprite = (m_Hovering ? hoverGraphic : m_MainGraphic);

			//Play hover audio if hovering the button
			if (m_Hovering && m_HoverAudio)
			{
				if (m_HoverAudio.isPlaying)
				{
					m_HoverAudio.Restart();
				}
				else
				{
					m_HoverAudio.Play();
				}
			}
		}

		/// <summary>
		/// Subclasses override this. The base never reports a hit.
		/// </summary>
		protected virtual bool TransparencyCheck()
		{
			return false;
		}
	}
}
