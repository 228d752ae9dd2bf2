/*
 * Holds a table of story actors, each with a name, an in-game name and mood portraits, and is
 * loaded as a prefab from an asset bundle. LoadFromBundle must run as a coroutine to create the
 * shared instance, which then survives scene loads. Lookups take 1-based actor numbers and fall
 * back to a default name or portrait for unknown actors or missing portraits.
 */
using System.Collections.Generic;
using System.Collections;
using Echoes.GameManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes {
	public class StoryActors : MonoBehaviour
	{
        #region Helper_Classes
        [System.Serializable]
        class Actor
        {
            public string m_Name;
            public string m_InGameName;
            public List<Sprite> m_Portraits = new List<Sprite>();
        }
        #endregion
        const string s_DefaultName = "[Name]";
        const string _FileName = "story_actors";
        const string _ScriptName = "tahira_script";
        #region Inspector_Variables
        [SerializeField] Sprite m_DefaultPortrait;
        /// <summary>
        /// Actor number n is stored at index n - 1, so the array length caps the highest valid
        /// actor number.
        /// </summary>
        [SerializeField] Actor[] m_Actors = new Actor[32];
        #endregion
        #region Variables
        static StoryActors _Instance = null;
        #endregion
        public static IEnumerator LoadFromBundle () {
            string fileName = AssetBundleLoader.GetFileName(_FileName, null);
            WWW www = new WWW(fileName);
            yield return www;
            AssetBundle bundle = www.assetBundle;

            if (bundle == null) {
                Debug.LogError("No bundle found at " + fileName);
                yield break;
            }
            // Only the first asset name the bundle lists is loaded, as a GameObject that must
            // carry a StoryActors component.
            AssetBundleRequest request = bundle.LoadAssetAsync<GameObject>(bundle.GetAllAssetNames()[0]);
            yield return request;

            _Instance = Instantiate((request.asset) as GameObject).GetComponent<StoryActors>();
            // Unload(false) frees the bundle but keeps the loaded prefab and its instantiated
            // copy.
            bundle.Unload(false);
            DontDestroyOnLoad(_Instance);
        }
        #region Properties
        public static StoryActors instance {
            get {
                if (!_Instance)
                    LoadFromBundle();
                return _Instance;
            }
        }
        #endregion
        #region Methods
        #region Grabbers
        /// <summary>
        /// Example: actor 3 with two portraits asked for portrait 5 gets portrait 0 if it is set,
        /// or else the default; an unknown actor gets the default at once.
        /// </summary>
        public Sprite Portrait (int actor, int portrait) {
            if (!Exists(actor))
                return m_DefaultPortrait;
            if (portrait >= m_Actors[actor-1].m_Portraits.Count || m_Actors[actor-1].m_Portraits[portrait] == null) {
                if (m_Actors[actor-1].m_Portraits.Count > 0 && m_Actors[actor-1].m_Portraits[0] != null)
                    return m_Actors[actor-1].m_Portraits[0];
                return m_DefaultPortrait;
            }
            return m_Actors[actor-1].m_Portraits[portrait];
        }
        public string Name (int actor) {
            if (!Exists(actor))
                return s_DefaultName;
            // Returns the in-game name, not m_Name.
            return m_Actors[actor-1].m_InGameName;
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Valid numbers run from 1 to m_Actors.Length with a non-null entry; 0 and negatives are
        /// rejected.
        /// </summary>
        public bool Exists (int index) {
            return index > 0 && index <= m_Actors.Length && m_Actors[index-1] != null;
        }
        void OnDestroy () {
            // Clears the shared reference only when this object is the registered instance.
            if (_Instance == this)
                _Instance = null;
        }
        #endregion
        #endregion
    }
}
