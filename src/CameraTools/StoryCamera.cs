using System;
using System.Collections;
using UnityEngine;

namespace Echoes.CameraTools
{
	/// <summary>
	/// Camera tools specific for story purposes.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class StoryCamera : MonoBehaviour 
	{
		/// <summary>
		/// How far the camera must travel before needing to animate it.
		/// </summary>
		const float _MinimumMoveDistance = 0.01f;
		/// <summary>
		/// The smallest size we allow the camera to be.
		/// </summary>
		const float _MinSize = 5.4f;
		/// <summary>
		/// Our unit transition speed in field units.
		/// </summary>
		const float _UnitsPerSecond = 15f;

		/// <summary>
		/// The stored static reference to the instance of StoryCamera.
		/// </summary>
		static StoryCamera _Instance = null;
		/// <summary>
		/// The public static access point to the instance of StoryCamera.
		/// </summary>
		public static StoryCamera instance {
			// Resolved lazily from the main camera, so this is null if the main camera has no
			// StoryCamera component.
			get { return _Instance ?? (_Instance = Camera.main.GetComponent<StoryCamera>()); }
		}

		/// <summary>
		/// The stored camera component.
		/// </summary>
		Camera m_Camera;
		/// <summary>
		/// The stored anchor point.
		/// </summary>
		Transform m_Anchor;
		/// <summary>
		/// The stored reference transform.
		/// </summary>
		Transform m_RefTransform;
		/// <summary>
		/// The public access point to the reference transform (made a property to avoid Awake issues).
		/// </summary>
		Transform refTransform {
			get { 
				if (m_RefTransform == null) {
					// With a parent, the parent is what moves, so the camera keeps its local
					// offset inside that rig.
					m_RefTransform = transform.parent == null ? transform : transform.parent;
				}
				return m_RefTransform; 
			}
		}

		/// <summary>
		/// The stored coroutine that is handling our zoom movements.
		/// </summary>
		Coroutine m_ZoomCoroutine;
		/// <summary>
		/// The stored coroutine that is handling our pan movements.
		/// </summary>
		Coroutine m_PanCoroutine;

		/// <summary>
		/// The publicly queryable bool for camera movement.
		/// </summary>
		public bool moving {
			// True while either a pan or a zoom coroutine runs; each coroutine clears its own
			// field when it finishes.
			get { return m_ZoomCoroutine != null || m_PanCoroutine != null; }
		}

		/// <summary>
		/// The cleaned up camera reference.
		/// </summary>
		Camera mainCamera { 
			get { return m_Camera ?? (m_Camera = GetComponent<Camera>()); }
		}

		/// <summary>
		/// [SerializeField] Boundaries for orthographic view.
		/// </summary>
		[SerializeField] Rect m_OrthographicBounds = new Rect(0,0,0,0);
		/// <summary>
		/// [SerializeField] Boundaries for isometric view.
		/// </summary>
		[SerializeField] Rect m_IsometricBounds = new Rect(0,0,0,0);

		/// <summary>
		/// [SerializeField] The largest we're allowing the camer to zoom.
		/// </summary>
		[SerializeField] float m_MaxZoom = 10.8f;
		/// <summary>
		/// [SerializeField] The smallest we're allowing the camera to zoom.
		/// </summary>
		[SerializeField] float m_MinZoom = 5.4f;

		/// <summary>
		/// Cleans up the static reference to the instance, and stops all coroutines.
		/// </summary>
		void OnDestroy()
		{
			// Clearing the static lets the next access find the camera again after a scene change.
			StopAllCoroutines();
			_Instance = null;
		}

		#region Static Actions

		/// <summary>
		/// Both stops any active animations and anchors the camera to the provided transform.
		/// </summary>
		public void AnchorToTransform(Transform t)
		{
			if (m_ZoomCoroutine != null) {
				StopCoroutine(m_ZoomCoroutine);
				m_ZoomCoroutine = null;
			}
			if (m_PanCoroutine != null) {
				StopCoroutine(m_PanCoroutine);
				m_PanCoroutine = null;
			}

			// Jump clears the anchor, so the anchor is set only after the jump.
			Jump(t.position);
			m_Anchor = t;
		}
		#endregion

		#region Public Actions

		/// <summary>
		/// Moves the camera with the provided CameraMoveData.
		/// </summary>
		public void Move(CameraMoveData move)
		{
			if (move == null) {
				return;
			}
			
			// A 0.1 threshold here, and a smaller one inside Move, keeps a story move from
			// restarting a pan for tiny differences.
			if (Vector2.Distance(refTransform.position, move.target) > 0.1f) {
				Move(move.target, move.time);
			}

			// A zoom of zero means the zoom is left unchanged.
			if (move.zoom != 0) {
				Zoom(move.zoom, move.time);
			}
		}

		/// <summary>
		/// Moves the camera to the designated position over a designated time.
		/// </summary>
		public void Move(Vector2 target, float time)
		{
			// The target is clamped first, so the distance check compares against where the camera
			// can actually go.
			target = Bind(target);
			
			if (Vector2.Distance(refTransform.position, target) < _MinimumMoveDistance) {
				return;
			}
			else {
				// An explicit move ends any follow, otherwise Update would pull the camera back to
				// the anchor.
				m_Anchor = null;
				if (m_PanCoroutine != null) {
					StopCoroutine(m_PanCoroutine);
					m_PanCoroutine = null;
				}
				// A time of zero snaps at once; it also avoids dividing by zero in PanOverTime.
				if (time == 0) {
					Jump(target);
				}
				else {
					m_PanCoroutine = StartCoroutine(PanOverTime(time, target));
				}
			}
		}

		/// <summary>
		/// Moves the camera to the designated position always at _UnitsPerSecond unit/second.
		/// </summary>
		public float MoveDynamic(Vector2 target, float zoom = 0)
		{
			// The same duration drives both the pan and the zoom, so they finish together.
			float time = CameraUtility.DynamicPanTime(refTransform.position, target);
			Move(target, time);
			if (zoom != 0) {
				Zoom(zoom, time);
			}

			return time;
		}

		/// <summary>
		/// Zoom the camera to the desired zoom over the specified time.
		/// </summary>
		public void Zoom(float newZoom, float time = 0)
		{
			// The zoom is clamped to the range set in the editor; if MinZoom is above MaxZoom,
			// MinZoom wins.
			newZoom = Math.Max(m_MinZoom, Math.Min(m_MaxZoom, newZoom));
			if (m_ZoomCoroutine != null) {
				StopCoroutine(m_ZoomCoroutine);
				m_ZoomCoroutine = null;
			}

			if (time == 0) {
				mainCamera.orthographicSize = newZoom;
			}
			else {
				m_ZoomCoroutine = StartCoroutine(ZoomOverTime(time, newZoom));
			}
		}

		/// <summary>
		/// Jump the camera to the specified position and stop any animations.
		/// </summary>
		public void Jump(Vector2 target)
		{
			m_Anchor = null;

			// Translate takes a delta, so this moves by the offset between the bound target and
			// the current position.
			refTransform.Translate((Vector3)(Bind(target) - (Vector2)refTransform.position));
			CameraUtility.Snap(refTransform);
		}

		/// <summary>
		/// Jumps to a position and immediately sets the zoom.
		/// </summary>
		public void JumpWithZoom(Vector2 target, float zoom)
		{
			Jump(target);
			// Unlike Zoom, this size is not clamped, and it is set after Bind ran at the old size.
			mainCamera.orthographicSize = zoom;
		}

		#endregion

		#region Private Actions

		/// <summary>
		/// Bind position to restrictions set in editor.
		/// </summary>
		Vector2 Bind(Vector2 target)
		{
			// Extra half-height beyond the smallest size; at size 8.1 this is 2.7, so the usable
			// area shrinks by 2.7 vertically and by 2.7 times the aspect horizontally.
			float offset = Mathf.Max(mainCamera.orthographicSize - _MinSize, 0);

			// A bounds rect with zero width and height means no bound on that axis.
			if (m_OrthographicBounds.width > 0 || m_OrthographicBounds.height > 0) {
				target.x = Math.Max(m_OrthographicBounds.x + (offset * mainCamera.aspect), target.x);
				target.x = Math.Min(m_OrthographicBounds.xMax - (offset * mainCamera.aspect), target.x);
				target.y = Math.Max(m_OrthographicBounds.y + offset, target.y);
				target.y = Math.Min(m_OrthographicBounds.yMax - offset, target.y);
			}
			if (m_IsometricBounds.width > 0 || m_IsometricBounds.height > 0) {
				Vector2 tempTarget = Grid.ToIsometric(target);
				// Scales the margin by the screen diagonal at the smallest size, so zooming out
				// keeps the corners inside the isometric bounds.
				float tempOffset = offset * Mathf.Sqrt(Mathf.Pow(_MinSize, 2) + Mathf.Pow(mainCamera.aspect * _MinSize, 2));
				tempTarget.x = Math.Max(m_IsometricBounds.x + tempOffset, tempTarget.x);
				tempTarget.x = Math.Min(m_IsometricBounds.xMax - tempOffset, tempTarget.x);
				tempTarget.y = Math.Max(m_IsometricBounds.y + tempOffset, tempTarget.y);
				tempTarget.y = Math.Min(m_IsometricBounds.yMax - tempOffset, tempTarget.y);
				// Clamping happens in isometric space and is then converted back, so both bounds
				// can apply one after the other.
				target = Grid.ToOrthographic(tempTarget);
			}

			return target;
		}

		/// <summary>
		/// Performs a zoom camera animation over a specified time to a given value.
		/// </summary>
		IEnumerator ZoomOverTime(float totalTime, float targetZoom)
		{
			float startZoom = mainCamera.orthographicSize;
			float currentTime = 0;
			// The last step can overshoot, so currentTime/totalTime can go slightly above 1.
			while (currentTime < totalTime) {
				currentTime += Time.deltaTime;
				mainCamera.orthographicSize = CameraUtility.Serp(startZoom, targetZoom, (currentTime/totalTime));
				yield return null;
			}

			m_ZoomCoroutine = null;
		}

		/// <summary>
		/// Performs a pan over a specified time to a given position.
		/// </summary>
		IEnumerator PanOverTime(float totalTime, Vector2 targetPosition)
		{
			Vector2 startPosition = refTransform.position;
			float currentTime = 0;
			while (currentTime < totalTime) {
				currentTime += Time.deltaTime;
				// The path is recomputed from the start each frame, so the pan ignores drift from
				// snapping.
				refTransform.Translate((Vector3)(CameraUtility.Serp(startPosition, targetPosition, currentTime/totalTime) - (Vector2)refTransform.position));
				CameraUtility.Snap(refTransform);
				yield return null;
			}

			// Cleared here only on natural completion; StopCoroutine callers clear it themselves.
			m_PanCoroutine = null;
		}

		/// <summary>
		/// Moves camera to anchor if anchored.
		/// </summary>
		void Update()
		{
			// Follows the anchor every frame, still clamped to the bounds.
			if (m_Anchor != null) {
				refTransform.Translate((Vector3)(Bind(m_Anchor.position) - (Vector2)refTransform.position));
				CameraUtility.Snap(refTransform);
			}	
		}
		#endregion
	}
}
