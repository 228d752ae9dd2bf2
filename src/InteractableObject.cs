/*
 * Makes a sprite in the scene react to the player character while it has pending interaction
 * handlers. Callers queue handlers with AddInteraction. Each frame, LateUpdate lets an idle,
 * in-range, unblocked object claim the single static active slot: it swaps in the hover sprite,
 * shows the object's name, and lights the indicator and secondaries. Update then runs input only
 * on the active object. It drops the highlight when the story is busy or the player leaves range,
 * and when the interact key is released it clears the handlers and invokes them once. A static
 * list of objects with pending handlers lets ToggleAllInteractions show or hide every indicator
 * together.
 */
using Echoes.AudioTools;
using Echoes.Units;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Echoes
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class InteractableObject : MonoBehaviour
    {
        [SerializeField]
        private string m_DisplayName = string.Empty;
        [SerializeField]
        private SecondaryInteractableObject[] m_Secondaries = new SecondaryInteractableObject[0];
        /// <summary>
        /// Filled from this object's Collider2D components in Start; with none, inRange is always
        /// false and the object never activates.
        /// </summary>
        private Collider2D[] m_Colliders = new Collider2D[0];
        private SpriteRenderer m_Renderer;
        [SerializeField]
        private Sprite m_HoverSprite;
        [SerializeField]
        private InteractionIndicator m_Indicator;
        [SerializeField]
        private bool m_UseLongScroll;
        [SerializeField]
        private bool m_ForceIndicator;
        private const float _InteractionRadius = 0.5f;
        /// <summary>
        /// Holds whichever of the base and hover sprites is not on the renderer, and ActivateImage
        /// and DeactivateImage swap it with the renderer's sprite; null means there is nothing to
        /// swap.
        /// </summary>
        private Sprite m_InactiveSprite;
        private bool m_HasInteracted = false;
        /// <summary>
        /// Set when the first handler arrives while the player is already in range, so the object
        /// does not highlight until the player leaves range and comes back.
        /// </summary>
        private bool m_Blocked = false;

        public event Action OnNextInteraction;

        /// <summary>
        /// Only one object at a time can be highlighted and take input; this holds that object, or
        /// null when none is.
        /// </summary>
        private static InteractableObject _ActiveObject = null;
        /// <summary>
        /// Holds every object that has at least one pending handler, so indicators can be toggled
        /// together.
        /// </summary>
        private static List<InteractableObject> _AllEnabled = new List<InteractableObject>();

        public static void ToggleAllInteractions(bool toggleState)
        {
            if (toggleState)
            {
                for (int i = 0; i < _AllEnabled.Count; ++i)
                    _AllEnabled[i].ShowIndicator();
            }
            else
            {
                for (int i = 0; i < _AllEnabled.Count; ++i)
                    _AllEnabled[i].HideIndicator();
            }
        }

        /// <summary>
        /// True when the player character is within 0.5 units of the nearest point on any
        /// collider's bounds; a player inside the bounds counts as distance 0.
        /// </summary>
        private bool inRange
        {
            get
            {
                for (int i = 0; i < m_Colliders.Length; ++i)
                {
                    if (Vector2.Distance(m_Colliders[i].bounds.ClosestPoint(Tahira.instance.transform.position),
                        Tahira.instance.transform.position) < _InteractionRadius)
                        return true;
                }

                return false;
            }
        }

        public bool indicatorVisible
        {
            // False when no indicator is assigned.
            get { return m_Indicator && m_Indicator.visible; }
        }

        private void Start()
        {
            m_Renderer = GetComponent<SpriteRenderer>();
            m_Colliders = GetComponents<Collider2D>();
            // Starts out holding the hover sprite, so the first activation puts it on the renderer
            // and keeps the base sprite for deactivation.
            m_InactiveSprite = m_HoverSprite;
        }

        private void OnDestroy()
        {
            // Leaving the static list here keeps ToggleAllInteractions from touching a destroyed
            // component.
            _AllEnabled.Remove(this);
        }

        private void Update()
        {
            // The block lifts only after the player walks out of range, whether or not this object
            // is active.
            if (m_Blocked && !inRange)
                m_Blocked = false;

            if (_ActiveObject != this)
                return;

            if (OnNextInteraction == null || !StoryManager.instance.idle)
            {
                DeactivateImage();
                return;
            }

            if (!inRange)
            {
                DeactivateImage();
                return;
            }

            // Fires on key release rather than press, and only on the object that holds the active
            // slot.
            if (Inputs.KeyUp(Inputs.Key.Interact, Inputs.Key.InteractAlt))
            {
                Inputs.EatKeys();
                m_HasInteracted = true;
                // Cleared before the handlers run, so a handler that adds a new interaction keeps it.
                Action interactions = OnNextInteraction;
                ClearInteraction();
                interactions();
            }
        }

        private void LateUpdate()
        {
            if (OnNextInteraction == null || !StoryManager.instance.idle)
                return;

            // Objects compete for the slot here: the first whose LateUpdate runs while it is empty
            // claims it, and later ones see it taken and wait.
            if (!_ActiveObject && !m_Blocked && inRange)
                ActivateImage();
        }

        private void ActivateImage()
        {
            if (StoryManager.instance.interactAudio)
                StoryManager.instance.interactAudio.Play();

            if (InteractableObjectName.instance)
                InteractableObjectName.instance.ShowObjectName(m_DisplayName, m_UseLongScroll);

            // A null spare sprite means there is no hover sprite, so the renderer keeps its
            // current one.
            if (m_InactiveSprite != null)
            {
                Sprite stored = m_Renderer.sprite;
                m_Renderer.sprite = m_InactiveSprite;
                m_InactiveSprite = stored;
            }

            for (int i = 0; i < m_Secondaries.Length; ++i)
                m_Secondaries[i].ActivateImage();

            if (m_Indicator)
                m_Indicator.MakeActive();

            _ActiveObject = this;
        }

        private void DeactivateImage()
        {
            if (InteractableObjectName.instance)
                InteractableObjectName.instance.HideObjectName();

            if (m_InactiveSprite)
            {
                Sprite stored = m_Renderer.sprite;
                m_Renderer.sprite = m_InactiveSprite;
                m_InactiveSprite = stored;
            }

            for (int i = 0; i < m_Secondaries.Length; ++i)
                m_Secondaries[i].DeactivateImage();

            if (m_Indicator)
                m_Indicator.MakeInactive();

            // Frees the slot so another in-range object can claim it in the next LateUpdate.
            _ActiveObject = null;
        }

        /// <summary>
        /// Replaces both sprites while keeping the current highlight state. Example: while active
        /// with base B and highlight H, the renderer shows H and B is kept, so deactivation swaps
        /// back to B. With no highlight, the renderer shows B and nothing is kept to swap. A null
        /// base sprite is ignored.
        /// </summary>
        public void SwitchSprites(Sprite baseSprite, Sprite highlightSprite)
        {
            if (baseSprite == null)
                return;

            if (_ActiveObject == this)
            {
                m_Renderer.sprite = highlightSprite ?? baseSprite;
                m_InactiveSprite = highlightSprite ? baseSprite : null;
            }
            else
            {
                m_Renderer.sprite = baseSprite;
                m_InactiveSprite = highlightSprite;
            }
        }

        public void AddInteraction(Action interaction)
        {
            // Only the first handler registers the object and may set the block; later handlers
            // just join the event.
            if (OnNextInteraction == null)
            {
                if (!_AllEnabled.Contains(this))
                    _AllEnabled.Add(this);
                if (inRange)
                    m_Blocked = true;
            }

            OnNextInteraction += interaction;
            ShowIndicator();
        }

        private void ShowIndicator()
        {
            if (m_Indicator)
            {
                // Once the player has interacted, the indicator only reappears while forcing is
                // on.
                if (!m_HasInteracted || m_ForceIndicator)
                    m_Indicator.Show();
            }
        }

        private void HideIndicator()
        {
            if (m_Indicator)
                m_Indicator.Hide();
        }

        public void SetForceIndicatorState(bool forceState)
        {
            // Acts only when the value changes; turning forcing off hides the indicator even when
            // a handler is still pending.
            if (m_ForceIndicator != forceState)
            {
                m_ForceIndicator = forceState;
                if (OnNextInteraction != null && m_ForceIndicator)
                    ShowIndicator();
                else
                    HideIndicator();
            }
        }

        public void RemoveInteraction(Action interaction)
        {
            OnNextInteraction -= interaction;
            // When the last handler is removed, the object leaves the static list and its block
            // resets.
            if (OnNextInteraction == null)
            {
                _AllEnabled.Remove(this);
                m_Blocked = false;
                HideIndicator();
            }
        }

        /// <summary>
        /// Shows or hides the indicator directly, bypassing the interacted and forcing rules that
        /// ShowIndicator applies.
        /// </summary>
        public void SetIndicatorState(bool state)
        {
            if (!m_Indicator) return;

            if (state)
                m_Indicator.Show();
            else
                m_Indicator.Hide();
        }

        /// <summary>
        /// Drops every pending handler at once. If this object holds the active slot, it is
        /// deactivated first so the name panel and sprites revert.
        /// </summary>
        public void ClearInteraction()
        {
            m_Blocked = false;
            if (_ActiveObject == this)
                DeactivateImage();
            OnNextInteraction = null;
            if (m_Indicator)
                m_Indicator.Hide();
        }
    }
}
