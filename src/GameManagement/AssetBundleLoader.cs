/*
 * Collects animator-controller requests by key, loads each controller from an asset bundle file
 * under the data folder, and hands it to the Animators waiting for it. Requests sit in two lists,
 * one for units and one for everything else, and each entry caches its controller once loaded, so
 * later requests for that key are served at once. A full load through StartBundleLoad marks the
 * loader loaded, after which unknown keys are refused until LevelLoader's start-of-level event
 * clears the flag. A preload clears all waiting targets, asks OnPreloadBundles listeners to
 * re-request what a level needs, prunes entries nobody asked for, then loads the rest.
 */
namespace Echoes.GameManagement {
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using System.Collections;
    using System.Text;


    public class AssetBundleLoader : MonoBehaviour {
        public enum AssetQuality {
            None,
            Low_Def,
            Standard_Def,
            High_Def
        }
        
        public static event Action OnStartLoadingBundles;
        public static event Action OnAllBundlesLoaded;
        /// <summary>
        /// Raised by PreLoadBundles with the level index; a listener that re-requests keys should
        /// set preloaded to true so that unrequested entries are dropped.
        /// </summary>
        public static event Action<int> OnPreloadBundles;

        private static AssetBundleLoader _Instance = null;

        private const string _File = "file://";
        private const string _Bundles = "/Bundles/";
        private const string _Controllers = "Assets/Animator Controllers/";
        private const string _Animator = ".controller";
        private const string _Units = "Units/";
        private const string _Effects = "Effects/";
        private const string _Environments = "Environments/";
        private const string _HD = ".hd";
        private const string _ObjectName = "Bundle Manager";

        private bool m_Loaded;
        private bool m_Preloaded;
        private bool m_Loading;

        private List<BundleRequests> m_Bundles = new List<BundleRequests>();
        private List<BundleRequests> m_UnitBundles = new List<BundleRequests>();

        /// <summary>
        /// Created on first access as a new GameObject carrying this component; Awake then keeps
        /// that object across scene loads.
        /// </summary>
        public static AssetBundleLoader instance {
            get {
                return _Instance ?? (_Instance = new GameObject(_ObjectName).AddComponent <AssetBundleLoader> ());
            }
        }

        public bool loaded {
            get {
                return m_Loaded;
            }
        }

        public bool loading
        {
            get {
                return m_Loading;
            }
        }

        public bool preloaded {
            get {
                return m_Preloaded;
            }

            set {
                m_Preloaded = value;
            }
        }

        /// <summary>
        /// One key's entry: the cached controller once its bundle has loaded, and the Animators
        /// waiting for it until then. hasRecentRequest starts true and is cleared by each preload,
        /// so only keys requested again afterwards survive pruning.
        /// </summary>
        private class BundleRequests {
            private string m_Name;
            private bool m_RecentRequest = true;
            public RuntimeAnimatorController controller;
            public List<Animator> targets = new List<Animator>();

            public BundleRequests(string s) {
                m_Name = s;
            }

            public bool hasRecentRequest {
                get {
                    return m_RecentRequest;
                }

                set {
                    m_RecentRequest = value;
                }
            }

            public string name {
                get {
                    return m_Name;
                }
            }
        }

        void OnDestroy()
        {
            // A destroyed duplicate leaves the kept instance in the static slot.
            if (_Instance == this)
                _Instance = null;
            LevelLoader.OnStartLoadLevel -= Reset;
        }

        /// <summary>
        /// Destroy(this) removes only the duplicate component, not its GameObject. An instance made
        /// through the accessor reaches the else branch, because AddComponent runs Awake before
        /// _Instance is assigned.
        /// </summary>
        void Awake() {
            if(_Instance != null && _Instance != this) {
                Destroy(this);
            } else {
                LevelLoader.OnStartLoadLevel += Reset;
                DontDestroyOnLoad(gameObject);
            }
        }

        public void StartBundleLoad()
        {
            StartCoroutine(LoadBundles());
        }

        public void StartPreload(int target)
        {
            StartCoroutine(PreLoadBundles(target));
        }

        public IEnumerator PreLoadBundles(int levelIndex)
        {
            m_Loading = true;

            // Targets and recent flags are cleared for every entry before listeners re-request;
            // cached controllers stay.
            for (int i = 0; i < m_UnitBundles.Count; i++)
            {
                m_UnitBundles[i].targets.Clear();
                m_UnitBundles[i].hasRecentRequest = false;
            }

            for (int i = 0; i < m_Bundles.Count; i++)
            {
                m_Bundles[i].targets.Clear();
                m_Bundles[i].hasRecentRequest = false;
            }

            // Listeners run synchronously inside the next call, so this flag shows only whether
            // one of them set it during this preload. If none did, no entry is pruned.
            m_Preloaded = false;

            if (OnPreloadBundles != null)
                OnPreloadBundles(levelIndex);
            if(m_Preloaded)
            {
                // The index advances only past kept entries: for A kept, B dropped, C kept, B is
                // removed at index 1, C shifts to 1 and is kept, leaving two entries.
                for (int i = 0; i < m_UnitBundles.Count;)
                {
                    if (!m_UnitBundles[i].hasRecentRequest)
                    {
                        m_UnitBundles.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                for (int i = 0; i < m_Bundles.Count;)
                {
                    if (!m_Bundles[i].hasRecentRequest)
                    {
                        m_Bundles.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            System.GC.Collect();
            // Effects load before units, one bundle at a time, since each yield waits for its
            // coroutine to finish; entries that already hold a controller only reassign it to
            // their targets.
            for (int i = 0; i < m_Bundles.Count; i++) {
                yield return StartCoroutine(LoadBundle(m_Bundles[i], _Effects));
            }

            for (int i = 0; i < m_UnitBundles.Count; i++) {
                yield return StartCoroutine(LoadBundle(m_UnitBundles[i], _Units));
            }

            if(!StoryActors.instance) {
                yield return StartCoroutine(StoryActors.LoadFromBundle());
            }

            m_Loading = false;
        }

        IEnumerator LoadBundles() {
            // Waiting a frame lets requests made later in the same frame join the lists before
            // they are walked.
            yield return null;

            if (OnStartLoadingBundles != null) {
                OnStartLoadingBundles();
            }

            for(int i = 0; i < m_Bundles.Count; i++) {
                yield return StartCoroutine(LoadBundle(m_Bundles[i], _Effects));
            }

            for(int i = 0; i < m_UnitBundles.Count; i++) {
                yield return StartCoroutine(LoadBundle(m_UnitBundles[i], _Units));
            }

            if(!StoryActors.instance) {
                yield return StartCoroutine(StoryActors.LoadFromBundle());
            }

            // From here on RequestAnimator refuses new keys until Reset clears the flag.
            m_Loaded = true;

            if (OnAllBundlesLoaded != null) {
                OnAllBundlesLoaded();
            }
        }

        void Reset(int newLevel) {
            m_Loaded = false;
        }

        /// <summary>
        /// Either reuses the cached controller or loads the bundle file, takes its first listed
        /// asset as a RuntimeAnimatorController, caches it and assigns it to each target still
        /// alive; destroyed Animators test false and are skipped.
        /// </summary>
        IEnumerator LoadBundle(BundleRequests request, string type) {
            if(request.controller != null) {
                for (int i = 0; i < request.targets.Count; i++) {
                    if(request.targets[i]) {
                        request.targets[i].runtimeAnimatorController = request.controller;
                    }
                }

                yield break;
            }

            string url = GetFileName(request.name, type);
            WWW www = new WWW(url);

            yield return www;

            AssetBundle bundle = www.assetBundle;
            // The bundle stays valid without the request, so the request's buffers go at once.
            www.Dispose();
            if (bundle == null) {
                Debug.LogError("No bundle found at " + url);
                yield break;
            }

            AssetBundleRequest newRequest = bundle.LoadAssetAsync<RuntimeAnimatorController>(bundle.GetAllAssetNames()[0]);

            yield return newRequest;

            request.controller = (RuntimeAnimatorController)newRequest.asset;
            // Unload(false) frees the bundle file but keeps the loaded controller.
            bundle.Unload(false);
            
            for (int i = 0; i < request.targets.Count; i++) {
                if (request.targets[i]) {
                    request.targets[i].runtimeAnimatorController = request.controller;
                }
            }
        }

        public static string GetFileName(string bundleName, string type) {
            StringBuilder s = new StringBuilder();

            s.Append(_File);
            s.Append(Application.dataPath);
            s.Append(_Bundles);

            if (type != null) {
                s.Append(type);
            }

            s.Append(bundleName);
            s.Append(_HD);

            return s.ToString();
        }

        /// <summary>
        /// Finds the key in the unit or non-unit list; a match is marked requested and the Animator
        /// gets the cached controller now or is queued for it. An unknown key gets a new entry
        /// unless a full load has finished, in which case only an error is logged. A null Animator
        /// only registers the key, which is how preloads ask for bundles. The two lists are
        /// separate, so one key may exist in both.
        /// </summary>
        public void RequestAnimator(Animator animator, string key, bool isUnit) {
            List<BundleRequests> bundles = isUnit ? m_UnitBundles : m_Bundles;

            for(int i = 0; i < bundles.Count; i++) {
                if(bundles[i].name == key) {
                    bundles[i].hasRecentRequest = true;
                    if(animator) {
                        if(bundles[i].controller != null) {
                            animator.runtimeAnimatorController = bundles[i].controller;
                        } else {
                            bundles[i].targets.Add(animator);
                        }
                    }

                    return;
                }
            }

            if (m_Loaded) {
                Debug.LogError("Requested the animator \"" + key + "\", after bundles have been loaded.");
                return;
            }

            BundleRequests r = new BundleRequests(key);
            if (animator) r.targets.Add(animator);

            if(isUnit) {
                m_UnitBundles.Add(r);
            } else {
                m_Bundles.Add(r);
            }
        }

        /// <summary>
        /// Searches unit entries only and assigns whatever controller the entry holds, which is
        /// null until its bundle has loaded.
        /// </summary>
        public void GetAnimator(Animator animator, string name) {
            for (int i = 0; i < m_UnitBundles.Count; i++) {
                if (m_UnitBundles[i].name == name) {
                   
                    animator.runtimeAnimatorController = m_UnitBundles[i].controller;
                    return;
                }
            }
            Debug.LogError("Tried to set an animator with the key \"" + name + "\", which does not correspond to a loaded animation bundle");
        }
    }
}
