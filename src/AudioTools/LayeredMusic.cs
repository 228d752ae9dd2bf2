using System.Collections.Generic;
using UnityEngine;

namespace Echoes.AudioTools
{
	/// <summary>
	/// Stem music: every layer starts together and keeps playing so the layers stay in step; Play
	/// fades a layer in and Stop fades it out again over m_FadeTime. Layers start silent.
	/// </summary>
	public class LayeredMusic : MonoBehaviour
	{
		private static LayeredMusic _Instance = null;

		public static LayeredMusic instance
		{
			get
			{
				return _Instance ?? (_Instance = FindObjectOfType<LayeredMusic>());
			}
		}

		[SerializeField]
		MusicSource[] m_Layers = new MusicSource[0];

		[SerializeField]
		float m_FadeTime = 1f;

		List<MusicSource> m_Heard = new List<MusicSource>();

		void Start()
		{
			for (int i = 0; i < m_Layers.Length; i++)
			{
				m_Layers[i].volume = m_Heard.Contains(m_Layers[i]) ? 1f : 0f;
				m_Layers[i].Play();
			}
		}

		void Update()
		{
			// Each layer moves toward full or silent by 1/m_FadeTime per second (the volume clamps),
			// so a change during a fade turns back from the current level.
			float step = Time.deltaTime / m_FadeTime;
			for (int i = 0; i < m_Layers.Length; i++)
			{
				m_Layers[i].volume += m_Heard.Contains(m_Layers[i]) ? step : -step;
			}
		}

		void OnDestroy()
		{
			_Instance = null;
		}

		/// <summary>
		/// Fades the layer in; a track not among m_Layers is never heard.
		/// </summary>
		public void Play(MusicSource track)
		{
			if (!m_Heard.Contains(track))
			{
				m_Heard.Add(track);
			}
		}

		public void Stop(MusicSource track)
		{
			m_Heard.Remove(track);
		}
	}
}
