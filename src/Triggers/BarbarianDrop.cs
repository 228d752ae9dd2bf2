/*
 * Stages an entrance in which spawned barbarian units appear to drop from above. StartDrops spawns
 * and hides the units, then launches one DropUnit coroutine per chief and then per barbarian with
 * staggered delays. It waits for all drops through the shared m_DropsInProgress counter. Each drop
 * slides a separate animated sprite from an offset start to its spawn point and plays a crack, a
 * sound and screen shakes on landing before standing up. When every drop has ended, the drop
 * sprites are hidden and the real units are made opaque before Finish.
 */
using UnityEngine;
using System.Collections;

using Echoes.AudioTools;
using Echoes.CameraTools;
using Echoes.Units;

namespace Echoes.Triggers {
	public class BarbarianDrop : BaseTrigger {
		private const string _DropTrigger = "Drop";
		private const string _StandBool = "Stand";
		private const string _CrackTrigger = "Hit";

		/// <summary>
		/// Drop timings in seconds: the Drop animation trigger fires at _DropEarly and landing
		/// happens at _DropTime. The unit then holds for _HoldTime before standing and waits
		/// _StandTime more before it counts as done.
		/// </summary>
		private const float _DropEarly = 0.25f;
		private const float _DropTime = 0.5f;
		private const float _HoldTime = 0.3f;
		private const float _StandTime = 0.8f;

		/// <summary>
		/// Chief and barbarian spawns each take the next unused entry of their own array, so each
		/// array needs at least as many entries as spawns of that type. m_Cracks is indexed by
		/// spawn index instead, so it must cover every spawn.
		/// </summary>
		[SerializeField] private Animator[] m_Barbarians = new Animator[0];
		[SerializeField] private Animator[] m_Chiefs = new Animator[0];
		[SerializeField] private Animator[] m_Cracks = new Animator[0];

		[SerializeField] private UnitSpawnManager m_Spawner;

		[SerializeField] private Vector2 m_DropOffset = Vector2.zero;
		[SerializeField] private float m_ChiefDelay = 0.15f;
		[SerializeField] private float m_GroupDelay = 0.4f;
		[SerializeField] private float m_BarbDelay = 0.15f;

		[SerializeField] private ScreenShakeData[] m_ScreenShakes = new ScreenShakeData[0];

		[SerializeField] private AudioSource2D m_ImpactSounds;

		/// <summary>
		/// Counts DropUnit coroutines that have started but not yet finished; StartDrops waits for
		/// it to return to zero.
		/// </summary>
		private int m_DropsInProgress = 0;

		/// <summary>
		/// Drop sprites start hidden and are shown only while their drop runs.
		/// </summary>
		private void Awake(){
			for(int i = 0; i < m_Barbarians.Length; i++){
				m_Barbarians[i].GetComponent<SpriteRenderer>().enabled = false;
			}
			for(int i = 0; i < m_Chiefs.Length; i++){
				m_Chiefs[i].GetComponent<SpriteRenderer>().enabled = false;
			}
		}

		public override void Activate(){
			StartCoroutine(StartDrops());
		}

		private IEnumerator StartDrops(){
			var spawns = m_Spawner.SpawnUnits();

			// Spawned units are made fully transparent, so only the drop sprites are seen until
			// every drop has ended.
			for (int i = 0; i < spawns.Count; i++){
				var color = spawns[i].sprite.color;
				color.a = 0f;
				spawns[i].sprite.color = color;
			}
			var chiefs = 0;
			for (int i = 0; i < spawns.Count; i++){
				if(spawns[i].unitType == UnitManager.UnitType.barbarian_chief){
					StartCoroutine(DropUnit(m_Chiefs[chiefs], m_Cracks[i], (m_DropOffset + (Vector2)spawns[i].transform.position), (Vector2)spawns[i].transform.position));
					chiefs++;
					yield return new WaitForSeconds(m_ChiefDelay);
				}
			}
			
			// The group delay separates the chief wave from the barbarian wave and is skipped when
			// no chiefs were spawned.
			if(chiefs > 0){ yield return new WaitForSeconds(m_GroupDelay); }

			var barbs = 0;
			for (int i = 0; i < spawns.Count; i++){
				if(spawns[i].unitType == UnitManager.UnitType.barbarian){
					StartCoroutine(DropUnit(m_Barbarians[barbs], m_Cracks[i], (m_DropOffset + (Vector2)spawns[i].transform.position), (Vector2)spawns[i].transform.position));
					barbs++;
					yield return new WaitForSeconds(m_BarbDelay);
				}
			}

			// Polling covers drops still running after the last stagger delay, such as the final
			// barbarian's roughly 0.5 + 0.3 + 0.8 = 1.6 seconds of drop, hold and stand.
			while(m_DropsInProgress > 0){
				yield return null;
			}

			for (int i = 0; i < m_Barbarians.Length; i++){
				m_Barbarians[i].enabled = false;
				m_Barbarians[i].GetComponent<SpriteRenderer>().enabled = false;
			}
			for (int i = 0; i < m_Chiefs.Length; i++){
				m_Chiefs[i].enabled = false;
				m_Chiefs[i].GetComponent<SpriteRenderer>().enabled = false;
			}

			for (int i = 0; i < spawns.Count; i++){
				var color = spawns[i].sprite.color;
				color.a = 1f;
				spawns[i].sprite.color = color;
			}
			
			Finish();
		}

		private IEnumerator DropUnit(Animator dropObject, Animator crackObject, Vector2 start, Vector2 end){
			// StartCoroutine runs this body up to its first yield synchronously, so the counter is
			// already raised before StartDrops can check it.
			m_DropsInProgress++;
			dropObject.enabled = true;
			dropObject.GetComponent<SpriteRenderer>().enabled = true;
			var transPos = dropObject.transform.position;
			transPos.x = start.x;
			transPos.y = start.y;
			dropObject.transform.position = transPos;

			var time = 0f;

			while(time < _DropEarly){
				time += Time.deltaTime;
				// Progress is measured against the full _DropTime even in this first phase, so the
				// slide stays continuous: at 0.25 s the sprite is halfway from start to end. Lerp
				// clamps, so overshooting on the last frame stops exactly at end.
				transPos = Vector2.Lerp(start, end, time / _DropTime);
				transPos.z = dropObject.transform.position.z;
				dropObject.transform.position = transPos;
				yield return null;
			}

			// Stand is cleared so the animator leaves any standing state before the Drop trigger
			// plays.
			dropObject.SetBool(_StandBool, false);
			dropObject.SetTrigger(_DropTrigger);
			
			while(time < _DropTime){
				time += Time.deltaTime;
				transPos = Vector2.Lerp(start, end, time / _DropTime);
				transPos.z = dropObject.transform.position.z;
				dropObject.transform.position = transPos;
				yield return null;
			}

			m_ImpactSounds.Play();
			// The crack animator moves to the landing point but keeps its own z.
			transPos = crackObject.transform.position;
			transPos.x = end.x;
			transPos.y = end.y;
			crackObject.transform.position = transPos;
			crackObject.SetTrigger(_CrackTrigger);

			// Screen shake
			for (int i = 0; i < m_ScreenShakes.Length; i++){
				// Each configured shake is added as a clone, so the serialized data itself is not
				// passed to ScreenShake.
				ScreenShake.instance.AddShake(m_ScreenShakes[i].Clone());
			}

			yield return new WaitForSeconds(_HoldTime);

			dropObject.SetBool(_StandBool, true);
			yield return new WaitForSeconds(_StandTime);
			m_DropsInProgress--;
		}
	}
}
