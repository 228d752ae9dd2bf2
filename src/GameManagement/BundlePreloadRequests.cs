/*
 * Answers the bundle loader's preload event with per-level key lists, and persists across scene
 * loads to do so. For the first PreloadData whose scene index equals the level, it requests the
 * always-included keys as non-unit entries, then that entry's unit and object keys, and marks the
 * loader preloaded so unrequested bundles are pruned. A level with no matching entry requests
 * nothing and leaves preloaded false, so the loader keeps every bundle.
 */
namespace Echoes.GameManagement {
    using System;
    using UnityEngine;

    public class BundlePreloadRequests : MonoBehaviour
    {
        [SerializeField]
        private PreloadData[] m_Preloads = new PreloadData[0];

        [SerializeField]
        private string[] m_AlwaysInclude = new string[0];

        /// <summary>
        /// Class for defining bundle preload data.
        /// </summary>
        [System.Serializable]
        public class PreloadData
        {
            [SerializeField]
            private string m_Name;

            /// <summary>
            /// An entry left at -1 is matched only by a preload for level -1.
            /// </summary>
            [SerializeField]
            private int m_SceneIndex = -1;

            [SerializeField]
            private string[] m_UnitPreloadRequests = new string[0];

            [SerializeField]
            private string[] m_ObjectPreloadRequests = new string[0];

            public int sceneIndex
            {
                get
                {
                    return m_SceneIndex;
                }
            }

            public void RequestPreload()
            {
                for (int i = 0; i < m_UnitPreloadRequests.Length; i++)
                {
                    // A null Animator registers the key only; nothing is assigned here.
                    AssetBundleLoader.instance.RequestAnimator(null, m_UnitPreloadRequests[i], true);
                }

                for (int i = 0; i < m_ObjectPreloadRequests.Length; i++)
                {
                    AssetBundleLoader.instance.RequestAnimator(null, m_ObjectPreloadRequests[i], false);
                }
            }
        }

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            AssetBundleLoader.OnPreloadBundles += RequestPreloads;
        }

        void OnDestroy()
        {
            AssetBundleLoader.OnPreloadBundles -= RequestPreloads;
        }

        private void RequestPreloads(int level)
        {
            for (int i = 0; i < m_Preloads.Length; i++)
            {
                if (m_Preloads[i].sceneIndex == level)
                {
                   for(int index = 0; index < m_AlwaysInclude.Length; index++)
                    {
                        AssetBundleLoader.instance.RequestAnimator(null, m_AlwaysInclude[index], false);
                    }

                    m_Preloads[i].RequestPreload();
                    AssetBundleLoader.instance.preloaded = true;
                    // Later entries with the same scene index are never used.
                    break;
                }
            }
        }
    }
}
