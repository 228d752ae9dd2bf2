using System;
using System.Collections;
using System.Collections.Generic;
using Echoes.CameraTools;
using Echoes.GameManagement;
using UnityEngine;

namespace Echoes.Units
{
	/// <summary>
	/// The player's avatar in the adventure parts: walks with the movement keys while the player
	/// has control, walks to a point for cutscenes, and reports each collider she steps into.
	/// In battles her UnitManager on the same object stands in for her.
	/// </summary>
	public class Tahira : MonoBehaviour
	{
		#region Constants
		const string _Run = "Run";
		const string _FacingUp = "Facing Up";
		/// <summary>
		/// Divided by frames per tile this gives world units per second, as UnitMovement times
		/// its moves.
		/// </summary>
		const float _MoveRate = 64.56973f;
		#endregion

		#region Inspector_Variables
		[SerializeField] int m_FramesPerTile = 14;
		[SerializeField] int m_WalkFramesPerTile = 21;
		/// <summary>
		/// Nothing grants control at the start of a level, so she starts with it unless a scene
		/// says otherwise.
		/// </summary>
		[SerializeField] bool m_PlayerControl = true;
		[SerializeField] bool m_Walking = false;
		#endregion

		#region Variables
		static Tahira _Instance = null;
		UnitManager m_Unit;
		Animator m_Animator;
		Coroutine m_Move;
		bool m_KeyMoving;
		/// <summary>
		/// Colliders she stood in last frame; OnEnter fires only for ones not in here.
		/// </summary>
		List<Collider2D> m_Inside = new List<Collider2D>();
		#endregion

		#region Events
		public event Action OnPlayerControlStart, OnPlayerControlEnd, OnMoveEnd;
		public event Action<Collider2D> OnEnter;
		#endregion

		#region Properties
		public static Tahira instance
		{
			get { return _Instance ?? (_Instance = FindObjectOfType<Tahira>()); }
		}
		public UnitManager unit { get { return m_Unit ?? (m_Unit = GetComponent<UnitManager>()); } }
		public bool playerControl { get { return m_PlayerControl; } }
		public bool walking { get { return m_Walking; } }
		float speed { get { return _MoveRate / (m_Walking ? m_WalkFramesPerTile : m_FramesPerTile); } }
		#endregion

		#region Methods
		void Awake()
		{
			m_Animator = GetComponent<Animator>();
		}

		void Start()
		{
			if(m_PlayerControl)
				AnchorCamera();
			// The main menu lies over the first level: she has no control under it, and takes it
			// when the menu goes.
			if(m_PlayerControl && StartupMenu.instance && StartupMenu.instance.menuActive)
			{
				DisablePlayerControl();
				StartCoroutine(ControlAfterMenu());
			}
		}

		/// <summary>
		/// Gives her control back once the main menu has gone.
		/// </summary>
		IEnumerator ControlAfterMenu()
		{
			while(StartupMenu.instance && StartupMenu.instance.menuActive)
				yield return null;
			EnablePlayerControl();
		}

		void OnDestroy()
		{
			_Instance = null;
		}

		void Update()
		{
			if(m_PlayerControl && m_Move == null)
			{
				if(Inputs.KeyUp(Inputs.Key.ToggleRun, Inputs.Key.ToggleRunAlt))
					m_Walking = !m_Walking;

				Vector2 direction = Vector2.zero;
				if(Inputs.KeyHeld(Inputs.Key.Up, Inputs.Key.UpAlt))
					direction.y += 1;
				if(Inputs.KeyHeld(Inputs.Key.Down, Inputs.Key.DownAlt))
					direction.y -= 1;
				if(Inputs.KeyHeld(Inputs.Key.Left, Inputs.Key.LeftAlt))
					direction.x -= 1;
				if(Inputs.KeyHeld(Inputs.Key.Right, Inputs.Key.RightAlt))
					direction.x += 1;

				if(direction != Vector2.zero)
				{
					Animate(true, direction);
					Step((Vector2)transform.position + direction.normalized * speed * Time.deltaTime);
				}
				else if(m_KeyMoving)
					Animate(false, direction);
				m_KeyMoving = direction != Vector2.zero;
			}

			CheckColliders();
		}

		/// <summary>
		/// Raises OnEnter for every enabled collider of the scene whose bounds she has come into
		/// since last frame; her own colliders do not count.
		/// </summary>
		void CheckColliders()
		{
			Collider2D[] colliders = FindObjectsOfType<Collider2D>();
			List<Collider2D> inside = new List<Collider2D>();
			for(int i = 0; i < colliders.Length; i++)
			{
				if(colliders[i].enabled && colliders[i].gameObject != gameObject &&
					Vector2.Distance(colliders[i].bounds.ClosestPoint(transform.position), transform.position) == 0)
					inside.Add(colliders[i]);
			}

			List<Collider2D> previous = m_Inside;
			m_Inside = inside;
			for(int i = 0; i < inside.Count; i++)
			{
				if(!previous.Contains(inside[i]) && OnEnter != null)
					OnEnter(inside[i]);
			}
		}

		public void EnablePlayerControl()
		{
			if(m_PlayerControl)
				return;
			m_PlayerControl = true;
			AnchorCamera();
			if(OnPlayerControlStart != null)
				OnPlayerControlStart();
		}

		public void DisablePlayerControl()
		{
			if(!m_PlayerControl)
				return;
			m_PlayerControl = false;
			if(m_KeyMoving)
				Animate(false, Vector2.zero);
			m_KeyMoving = false;
			if(OnPlayerControlEnd != null)
				OnPlayerControlEnd();
		}

		/// <summary>
		/// Walks (or runs) to a world point, overriding the keys until she arrives; OnMoveEnd
		/// fires on arrival or when TahiraStop ends the move.
		/// </summary>
		public void TahiraMove(Vector2 target, bool walk)
		{
			TahiraStop();
			m_Walking = walk;
			m_Move = StartCoroutine(MoveTo(target));
		}

		/// <summary>
		/// Stands her still, ending a cutscene move or a key walk.
		/// </summary>
		public void TahiraStop()
		{
			Animate(false, Vector2.zero);
			m_KeyMoving = false;
			if(m_Move != null)
			{
				StopCoroutine(m_Move);
				m_Move = null;
				if(OnMoveEnd != null)
					OnMoveEnd();
			}
		}

		IEnumerator MoveTo(Vector2 target)
		{
			Animate(true, target - (Vector2)transform.position);
			while((Vector2)transform.position != target)
			{
				Step(Vector2.MoveTowards(transform.position, target, speed * Time.deltaTime));
				yield return null;
			}
			Animate(false, Vector2.zero);
			m_Move = null;
			if(OnMoveEnd != null)
				OnMoveEnd();
		}

		/// <summary>
		/// Moves in the plane and keeps her depth.
		/// </summary>
		void Step(Vector2 position)
		{
			transform.position = new Vector3(position.x, position.y, transform.position.z);
		}

		/// <summary>
		/// Sets the run state and, for a direction, the facing as UnitMovement.FaceDirection does:
		/// facing up when the isometric step points up, mirrored along the isometric x axis.
		/// </summary>
		void Animate(bool run, Vector2 direction)
		{
			if(direction != Vector2.zero)
			{
				Vector2 iso = Grid.ToIsometric(direction);
				Vector3 scale = transform.localScale;
				scale.x = Mathf.Abs(iso.x) > Mathf.Abs(iso.y) ? -1 : 1;
				transform.localScale = scale;
				if(m_Animator)
					m_Animator.SetBool(_FacingUp, iso.x + iso.y > 0);
			}
			if(m_Animator)
				m_Animator.SetBool(_Run, run);
		}

		/// <summary>
		/// The story camera follows her while the player has control.
		/// </summary>
		void AnchorCamera()
		{
			if(Camera.main && StoryCamera.instance)
				StoryCamera.instance.AnchorToTransform(transform);
		}
		#endregion
	}
}
