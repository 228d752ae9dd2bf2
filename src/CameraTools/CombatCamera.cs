using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Echoes.GameManagement;
using Echoes.Units;
using Echoes.Stealth;

namespace Echoes.CameraTools
{
	/// <summary>
	/// Main camera component for combat
	/// Manages client side camera movement and tracking for combat events
	/// </summary>
	public class CombatCamera : MonoBehaviour
	{
		const string _MouseScroll = "Mouse ScrollWheel";
		const string _EdgeScroll = "EdgeScroll";
		const string _EdgeSensitivity = "EdgeSensitivity";

		const float _EdgeThreshold = 0.01f;				//How close mouse can get to edge of screen before being seen as trying to pan camera
		const float _MinDrag = 0.25f;					//Minimum distance mouse has to be from right click pressed location to see as starting drag
		const float _MinSize = 5.4f;
		const float _MaxSize = 10.8f;
		const float _ViewportSize = 0.35f;				//Percent that camera moves to center on object rather than pan when commanded to track
		const float _ZoomSpeed = 0.1f;
		const float _EdgePanMultiplier = 0.0003f;
		const float _IsoRotation = 31.5f;				//Degrees camera isometric view is rotated from orthographic up
		const float _CentreYOffset = 0.8f;				//Height of camera centre in viewport

		/// <summary>
		/// Key to identify global camera
		/// </summary>
		static CombatCamera _Instance = null;
		static public CombatCamera instance
		{
			get
			{
				if(_Instance == null)
				{
					_Instance = Camera.main.GetComponent<CombatCamera>();
					if(_Instance == null)
					{
						_Instance = Camera.main.gameObject.AddComponent<CombatCamera>();
					}
				}

				return _Instance;
			}
		}

		Transform m_RefTransform;
		Transform refTransform
		{
			get
			{
				if(m_RefTransform == null)
				{
					m_RefTransform = transform.parent == null ? transform : transform.parent;
				}
				return m_RefTransform;
			}
		}

		/// <summary>
		/// Components
		/// </summary>
		public Camera cameraComponent
		{
			get { return m_Camera; }
		}

		/// <summary>
		/// State of the camera
		/// </summary>
		public bool autoMoving
		{
			get { return m_PanCoroutine != null; }
		}
		public bool dragging
		{
			get { return m_DraggingLeftClick; }
		}
		bool suspended
		{
			get { return Time.timeScale == 0 || (!CombatManager.inCombat && !Deployment.inDeployment && !StealthManager.instance.inStealth) || m_SuspendCount > 0 || CombatManager.instance.suspended; }
		}

		/// <summary>
		/// User input state
		/// </summary>
		bool m_DraggingLeftClick = false;
		bool m_DraggingMiddleClick = false;
		bool m_AILock = false;
		int m_SuspendCount = 0;

		/// <summary>
		/// Cached data
		/// </summary>
		[SerializeField]
		float m_MaxSize = _MaxSize;
		[SerializeField]
		float m_EdgePanMultiplier = 0.5f;
		bool m_EdgeScroll = true;
		Camera m_Camera;
		GlobalVariableManager m_Settings;
		StealthManager m_Stealth;
		bool m_GameIsFocus = true;
		Vector2 m_DragAnchor;
		Vector2 m_MoveAnchor;
		Vector2 m_CameraAnchor;
		Vector2 m_RetainedPosition;
		[SerializeField]
		Rect m_OrthographicBounds = new Rect(0, 0, 0, 0);
		[SerializeField]
		Rect m_IsometricBounds = new Rect(0, 0, 0, 0);

		/// <summary>
		/// Coroutine management
		/// </summary>
		Coroutine m_PanCoroutine = null;
		List<object> m_HoldObjects;

		/// <summary>
		/// Apply restrictions to camera movement
		/// </summary>
		public void SetOrthographicBounds(Rect bounds)
		{
			m_OrthographicBounds = bounds;
		}
		public void SetOrthographicBounds(Vector2 upper, Vector2 lower)
		{
			m_OrthographicBounds = new Rect(lower.x, lower.y, upper.x - lower.x, upper.y - lower.y);
		}
		public void SetIsometricBounds(Rect bounds)
		{
			m_IsometricBounds = bounds;
		}
		public void SetIsometricBounds(Vector2 upper, Vector2 lower)
		{
			m_IsometricBounds = new Rect(lower.x, lower.y, upper.x - lower.x, upper.y - lower.y);
		}
		public void SetMaxZoom(float zoom)
		{
			m_MaxSize = Math.Min(_MaxSize, Math.Max(zoom, _MinSize));
		}

		/// <summary>
		/// Public camera functions
		/// </summary>
		public void MoveCamera(Vector2 target)
		{
			if(!CheckBounds(target) || !enabled)
			{
				return;
			}

			StopCurrentPan();
			m_PanCoroutine = StartCoroutine(MoveCameraOverTime(Bind(target)));
		}

		/// <summary>
		/// Initialise runtime references
		/// </summary>
		void Awake()
		{
			/// Cache component references
			m_Camera = GetComponent<Camera>();

			m_MaxSize = Math.Min(m_MaxSize, _MaxSize);
			// Caps zoom so the widest view never exceeds the orthographic bounds; Bind relies on
			// the camera's half-extent growing by orthographicSize - _MinSize, taken off both sides,
			// so the growth may be half the bounds at most. With zero-size bounds this leaves
			// m_MaxSize at _MinSize, disabling zoom out.
			m_MaxSize = Math.Min(m_MaxSize, _MinSize + m_OrthographicBounds.height / 2);
			// Same cap horizontally: half the width is scaled by _MinSize / 9.6, so a bounds width
			// of 19.2 allows 5.4 of extra size.
			m_MaxSize = Math.Min(m_MaxSize, _MinSize + (m_OrthographicBounds.width / 2 * _MinSize / 9.6f));

			m_EdgeScroll = GlobalVariableManager.settings.GetBoolean(_EdgeScroll, true);
			// Sensitivity is offset by _ZoomSpeed so a setting of zero still pans; e.g. 0.5 gives
			// (0.5 + 0.1) * 0.0003 = 0.00018 world units per screen pixel per frame.
			m_EdgePanMultiplier = (GlobalVariableManager.settings.GetFloat(_EdgeSensitivity, 0.5f) + _ZoomSpeed) * _EdgePanMultiplier;
			// Kept so that OnDestroy unsubscribes from these settings without making new ones.
			m_Settings = GlobalVariableManager.settings;
			m_Settings.OnSetBool += SetEdgeScroll;
			m_Settings.OnSetFloat += SetEdgePanSpeed;

			/// Combat events
			CombatManager.instance.OnResetCombat += Reset;
			CombatManager.instance.OnActiveUnitChange += SetCameraLock;
			m_Stealth = StealthManager.instance;
			m_Stealth.OnStealthStart += RemoveCameraLock;
			PlayerInteraction.OnUnitActive += PanToActiveUnit;
			AI.UnitLayerAI.OnBecomeActive += PanToActiveUnit;
			UnitMovement.OnStartMoveCombat += PanToUnitMove;
			UnitCombat.OnUnitStartAttack += PanToAttack;
			UnitCombat.OnStartDenial += Suspend;
			UnitCombat.OnEndDenial += Resume;
		}

		void OnDestroy()
		{
			StopAllCoroutines();
			m_Settings.OnSetBool -= SetEdgeScroll;
			m_Settings.OnSetFloat -= SetEdgePanSpeed;
			// The scene's managers may already be gone when the scene closes.
			if(CombatManager.instance)
			{
				CombatManager.instance.OnResetCombat -= Reset;
				CombatManager.instance.OnActiveUnitChange -= SetCameraLock;
			}
			if(m_Stealth)
			{
				m_Stealth.OnStealthStart -= RemoveCameraLock;
			}
			PlayerInteraction.OnUnitActive -= PanToActiveUnit;
			AI.UnitLayerAI.OnBecomeActive -= PanToActiveUnit;
			UnitMovement.OnStartMoveCombat -= PanToUnitMove;
			UnitCombat.OnUnitStartAttack -= PanToAttack;
			UnitCombat.OnStartDenial -= Suspend;
			UnitCombat.OnEndDenial -= Resume;

			// Clears the static so the next access to instance finds or adds a component on the
			// current main camera.
			_Instance = null;
		}

		/// <summary>
		/// Camera movement and utility render frame update
		/// </summary>
		void Update()
		{
			/// No camera input allowed unless in combat or stealth, Time Stopped or enabled
			if(suspended)
			{
				return;
			}

			/// Update panning modes at the start of left click, since left clicking does not preserve middle clicking
			if(Inputs.KeyDown(Inputs.Key.LeftClick) || Input.GetMouseButtonDown(2))
			{
				if(!m_DraggingMiddleClick && !m_DraggingLeftClick)
				{
					m_DragAnchor = Input.mousePosition;
				}
			}

			/// Zoom
			float zoom = -Input.GetAxis(_MouseScroll) * 2;
			if(Inputs.KeyHeld(Inputs.Key.ZoomIn) && !Inputs.KeyHeld(Inputs.Key.ZoomOut))
			{
				zoom = -_ZoomSpeed;
			}
			else if(Inputs.KeyHeld(Inputs.Key.ZoomOut) && !Inputs.KeyHeld(Inputs.Key.ZoomIn))
			{
				zoom = _ZoomSpeed;
			}
			if(zoom != 0)
			{
				// Scroll is negated so scrolling forward shrinks orthographic size (zooms in);
				// result is clamped to [_MinSize, m_MaxSize].
				m_Camera.orthographicSize = Math.Max(Math.Min(m_Camera.orthographicSize + zoom, m_MaxSize), _MinSize);
			}

			if(Inputs.KeyUp(Inputs.Key.LeftClick) && m_DraggingLeftClick)
			{
				// Consumes the click that ended a drag so it is not also treated as a selection.
				Inputs.EatKeys();
				m_DraggingLeftClick = false;
			}
			if(Input.GetMouseButtonUp(2) && m_DraggingMiddleClick)
			{
				m_DraggingMiddleClick = false;
			}

			/// No further input can modify camera whilst AI locked, auto moving (panning) or during level clearing
			if(m_AILock || m_PanCoroutine != null || (int)TransparencyButton.highestBlockedLayer >= (int)TransparencyButton.Layer.ScreenUILayer)
			{
				return;
			}

			/// Get mouse position as screen percentage
			Vector2 target = refTransform.position;
			Vector2 mousePosition = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);

			if(Inputs.KeyHeld(Inputs.Key.LeftClick) || Input.GetMouseButton(2))
			{
				Vector2 mouseWorldPosition = m_Camera.ScreenToWorldPoint(Input.mousePosition);
				Vector2 dragWorldPosition = m_Camera.ScreenToWorldPoint(m_DragAnchor);
				if(!m_DraggingMiddleClick && Inputs.KeyHeld(Inputs.Key.LeftClick))
				{
					// A drag only starts once the cursor has moved more than _MinDrag world units,
					// so ordinary clicks do not move the camera. The anchor is then reset to the
					// current mouse so the camera does not jump by that threshold.
					if(!m_DraggingLeftClick && Vector2.Distance(mouseWorldPosition, dragWorldPosition) > _MinDrag)
					{
						StopCurrentPan();
						m_DraggingLeftClick = true;
						m_DragAnchor = Input.mousePosition;
						m_CameraAnchor = refTransform.position;
					}
					if(m_DraggingLeftClick)
					{
						// Moving the camera opposite the mouse's world offset keeps the grabbed
						// point under the cursor.
						target = m_CameraAnchor - (mouseWorldPosition - dragWorldPosition);
					}
				}
				// Left and middle drags are mutually exclusive; whichever starts first owns the
				// drag until its button is released.
				if(!m_DraggingLeftClick && Input.GetMouseButton(2))
				{
					if(!m_DraggingMiddleClick && Vector2.Distance(mouseWorldPosition, dragWorldPosition) > _MinDrag)
					{
						StopCurrentPan();
						m_DraggingMiddleClick = true;
						m_DragAnchor = Input.mousePosition;
						m_CameraAnchor = refTransform.position;
					}
					if(m_DraggingMiddleClick)
					{
						target = m_CameraAnchor - (mouseWorldPosition - dragWorldPosition);
					}
				}
			}
			else if(m_GameIsFocus)
			{
				if(Inputs.KeyHeld(Inputs.Key.CameraLeft) || (m_EdgeScroll && mousePosition.x <= _EdgeThreshold))
				{
					// Pan step scales with screen pixels, so the world distance per frame is the
					// same fraction of the screen at any resolution.
					target.x -= m_EdgePanMultiplier * Screen.width;
				}
				if(Inputs.KeyHeld(Inputs.Key.CameraDown) || (m_EdgeScroll && mousePosition.y <= _EdgeThreshold))
				{
					target.y -= m_EdgePanMultiplier * Screen.height;
				}
				if(Inputs.KeyHeld(Inputs.Key.CameraRight) || (m_EdgeScroll && mousePosition.x >= (1 - _EdgeThreshold)))
				{
					target.x += m_EdgePanMultiplier * Screen.width;
				}
				if(Inputs.KeyHeld(Inputs.Key.CameraUp) || (m_EdgeScroll && mousePosition.y >= (1 - _EdgeThreshold)))
				{
					target.y += m_EdgePanMultiplier * Screen.height;
				}
			}

			target = Bind(target);
			// Translate by the delta rather than setting position so the parent's z is kept.
			refTransform.Translate(target - (Vector2)refTransform.position);

			// Snapped after every move so rendering stays pixel aligned.
			CameraUtility.Snap(refTransform);
		}

		void Reset()
		{
			StopCurrentPan();
			m_DraggingLeftClick = false;
			m_AILock = false;
		}

		/// <summary>
		/// Test whether a world space position is outside the viewport
		/// </summary>
		bool CheckBounds(Vector2 target)
		{
			// Returns false only when target lies in the central box spanning _ViewportSize of the
			// half-extents, measured from the raised centre; true means a pan is warranted.
			if(Math.Abs(target.x - refTransform.position.x) <= _ViewportSize * m_Camera.orthographicSize * Screen.width / Screen.height)
			{
				if(Math.Abs(target.y - (refTransform.position.y + _CentreYOffset)) <= _ViewportSize * m_Camera.orthographicSize)
				{
					return false;
				}
			}

			return true;
		}
		bool CheckOffScreen(Vector2 target)
		{
			// Same test against the full half-extents without the centre offset, i.e. whether
			// target is outside the visible area.
			if(Math.Abs(target.x - refTransform.position.x) <= m_Camera.orthographicSize * Screen.width / Screen.height)
			{
				if(Math.Abs(target.y - refTransform.position.y) <= m_Camera.orthographicSize)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Settings
		/// </summary>
		void SetEdgePanSpeed(string key, float value)
		{
			if(key != _EdgeSensitivity)
			{
				return;
			}

			m_EdgePanMultiplier = (value + _ZoomSpeed) * _EdgePanMultiplier;
		}
		void SetEdgeScroll(string name, bool value)
		{
			if(name != _EdgeScroll)
			{
				return;
			}

			m_EdgeScroll = value;
		}
		Vector2 Bind(Vector2 target)
		{
			// Offset is how much larger than minimum the view is, so bounds shrink by it and the
			// screen edge, not the centre, stays within them. With only zero-size rects, target
			// passes through unchanged.
			float offset = m_Camera.orthographicSize - _MinSize;
			if(m_OrthographicBounds.width > 0 || m_OrthographicBounds.height > 0)
			{
				target.x = Math.Max(m_OrthographicBounds.x + (offset * m_Camera.aspect), target.x);
				target.x = Math.Min(m_OrthographicBounds.xMax - (offset * m_Camera.aspect), target.x);

				target.y = Math.Max(m_OrthographicBounds.y + offset, target.y);
				target.y = Math.Min(m_OrthographicBounds.yMax - offset, target.y);
			}

			if(m_IsometricBounds.width > 0 || m_IsometricBounds.height > 0)
			{
				Vector2 isoTarget = Grid.ToIsometric(target);

				// Iso bounds shrink by the diagonal growth: aspect 16/9 gives offset * about 2.04.
				float isoOffset = offset * Mathf.Sqrt(1 + Mathf.Pow(m_Camera.aspect, 2));
				isoTarget.x = Math.Max(m_IsometricBounds.x + isoOffset, isoTarget.x);
				isoTarget.x = Math.Min(m_IsometricBounds.xMax - isoOffset, isoTarget.x);

				isoTarget.y = Math.Max(m_IsometricBounds.y + isoOffset, isoTarget.y);
				isoTarget.y = Math.Min(m_IsometricBounds.yMax - isoOffset, isoTarget.y);

				// Iso clamp applies after the orthographic clamp, so where both are set the iso
				// limit wins.
				target = Grid.ToOrthographic(isoTarget);
			}

			return target;
		}

		/// <summary>
		/// Combat events
		/// </summary>
		void SetCameraLock(UnitManager unit)
		{
			m_AILock = false;
		}
		float CosineEasing(float currentTime, float totalTime)
		{
			// Maps t from 0 to 1 onto 0 to 1 with ease-in and ease-out: t = 0.5 gives (1 +
			// cos(1.5π)) / 2 = 0.5.
			return (1 + (float)Math.Cos((1 + currentTime / totalTime) * Math.PI)) / 2;
		}
		void PanToUnitMove(UnitManager mover, IntVector2 to, float time, List<object> blockers)
		{
			if(!enabled)
			{
				return;
			}

			StopCurrentPan();

			Vector2 end = Grid.instance.ToWorld(to);
			// If either end of the move is off screen, the pan holds the blockers so the move
			// waits for the camera; otherwise it only pans when the destination leaves the central
			// box and does not block.
			if(CheckOffScreen(end) || CheckOffScreen(mover.transform.position))
			{
				m_PanCoroutine = StartCoroutine(MoveCameraOverTime(Bind(end), blockers, time));
			}
			else if(CheckBounds(end))
			{
				m_PanCoroutine = StartCoroutine(MoveCameraOverTime(Bind(end), null, time));
			}
		}
		void PanToAttack(UnitManager attacker, List<UnitManager> targets, List<object> hold)
		{
			if(!enabled)
			{
				return;
			}

			StopCurrentPan();
			if(targets == null || targets.Count == 0)
			{
				if(CheckBounds(attacker.transform.position))
				{
					m_PanCoroutine = StartCoroutine(MoveCameraOverTime(Bind(attacker.transform.position)));
				}
				return;
			}

			Vector2 mid = new Vector2();
			for(int i = 0; i < targets.Count; ++i)
			{
				mid += (Vector2)targets[i].transform.position;
			}
			// Averages the targets and then averages that with the attacker, so the attacker
			// carries half the weight however many targets there are.
			mid /= targets.Count;
			mid += (Vector2)attacker.transform.position;
			mid /= 2f;

			if(CheckBounds(mid))
			{
				// Player attacks never wait for the camera; other controllers pass hold so the
				// attack waits for the pan.
				m_PanCoroutine = StartCoroutine(MoveCameraOverTime(Bind(mid), attacker.control == UnitManager.UnitController.Player ? null : hold));
			}
		}
		void PanToActiveUnit()
		{
			if(CombatManager.instance.activeUnit && enabled)
			{
				PanToActiveUnit(CombatManager.instance.activeUnit);
			}
		}
		void PanToActiveUnit(UnitManager activeUnit)
		{
			if(!enabled)
			{
				return;
			}

			StopCurrentPan();
			if(CheckBounds(activeUnit.transform.position))
			{
				m_PanCoroutine = StartCoroutine(MoveCameraOverTime(Bind(Grid.instance.ToWorld(activeUnit.movement.position))));
			}
		}
		void PanToActiveUnit(UnitManager activeUnit, List<object> blockers)
		{
			if(!enabled)
			{
				return;
			}

			StopCurrentPan();
			if(CheckBounds(activeUnit.transform.position))
			{
				m_PanCoroutine = StartCoroutine(MoveCameraOverTime(Bind(Grid.instance.ToWorld(activeUnit.movement.position)), blockers));
			}
		}

		/// <summary>
		/// Panning coroutine
		/// </summary>
		/// <param name="target">In world space</param>
		IEnumerator MoveCameraOverTime(Vector2 target, List<object> hold = null, float targetTime = -1)
		{
			if(hold != null)
			{
				m_HoldObjects = hold;
				// Adding itself to the shared list registers this pan as a blocker; StopCurrentPan
				// removes it, including when the pan is interrupted.
				m_HoldObjects.Add(this);
			}

			float currentTime = 0;
			float totalTime = (targetTime > 0) ? targetTime : CameraUtility.DynamicPanTime(target, refTransform.position);
			Vector2 startPosition = refTransform.position;
			// The elapsed time stops advancing while suspended, so the pan resumes rather than
			// skips ahead.
			while(currentTime < totalTime)
			{
				if(suspended)
				{
					yield return null;
				}
				else
				{
					currentTime += Time.deltaTime;

					refTransform.Translate(CameraUtility.Serp(startPosition, target, currentTime / totalTime) - (Vector2)refTransform.position);

					CameraUtility.Snap(refTransform);

					yield return null;
				}
			}

			// Clears m_PanCoroutine and releases blockers on normal completion so autoMoving
			// becomes false.
			StopCurrentPan();
		}
		void RemoveCameraLock()
		{
			m_AILock = false;
		}
		void StopCurrentPan()
		{
			if(m_PanCoroutine != null)
			{
				StopCoroutine(m_PanCoroutine);
				m_PanCoroutine = null;
				if(m_HoldObjects != null)
				{
					m_HoldObjects.Remove(this);
					m_HoldObjects = null;
				}
			}
		}

		/// <summary>
		/// Check game is focused
		/// </summary>
		IEnumerator OnApplicationFocus(bool focus)
		{
			if(!focus)
			{
				m_GameIsFocus = false;
				yield break;
			}

			yield return new WaitForSeconds(_MinDrag);	// Delay when clicking back into window to avoid accidental drag

			m_GameIsFocus = true;
		}
		void Suspend()
		{

		}
		void Resume()
		{

		}
	}
}
