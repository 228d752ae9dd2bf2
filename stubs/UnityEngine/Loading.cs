// Part of a stand-in for the Unity engine, not Unity itself: scene loading by build index, Resources,
// and WWW/AssetBundle over bundles the host registers (a bundle nobody registered is missing).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static int sceneCountInBuildSettings { get { return Engine.s_Scenes.Count; } }

		/// <summary>Loads in the next frame up to progress 0.9; activation waits there while
		/// allowSceneActivation is false, then replaces the scene in a later frame.</summary>
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.s_Scenes.Count)
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			AsyncOperation op = new AsyncOperation { m_Scene = sceneBuildIndex };
			Engine.s_SceneOps.Add(op);
			return op;
		}

		/// <summary>Called at the start of each frame: moves the first queued load on.</summary>
		internal static void Progress()
		{
			if (Engine.s_SceneOps.Count == 0)
				return;
			AsyncOperation op = Engine.s_SceneOps[0];
			if (op.m_Progress < 0.9f)
				op.m_Progress = 0.9f;
			else if (op.allowSceneActivation)
			{
				Engine.s_SceneOps.RemoveAt(0);
				Engine.LoadScene(op.m_Scene, true);
				op.m_Progress = 1f;
				op.m_Done = true;
			}
		}
	}
}

namespace UnityEngine
{
	public static partial class Resources
	{
		internal static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

		/// <summary>An asset the host registered under the path, else a file of that name (any
		/// extension) in the folder named by ECHOES_RESOURCES; null when there is none.</summary>
		public static Object Load(string path)
		{
			Object asset;
			if (s_Assets.TryGetValue(path, out asset))
				return asset;
			string folder = System.Environment.GetEnvironmentVariable("ECHOES_RESOURCES");
			string dir = string.IsNullOrEmpty(folder) ? null : Path.GetDirectoryName(Path.Combine(folder, path));
			if (dir == null || !Directory.Exists(dir))
				return null;
			string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
			if (file != null)
				LoadFile(file, ref asset);
			return asset;
		}

		/// <summary>Turns a resource file into an asset (written beside the asset types).</summary>
		static partial void LoadFile(string file, ref Object asset);
	}

	public class WWW : IEngineWait, System.IDisposable
	{
		readonly string m_Url;
		public WWW(string url) { m_Url = url; }
		bool IEngineWait.keepWaiting { get { return false; } }
		/// <summary>Lets go of the download's buffers (nothing is held here).</summary>
		public void Dispose() { }
		/// <summary>The bundle the host registered for this file, else null (a missing bundle).</summary>
		public AssetBundle assetBundle
		{
			get
			{
				string path = m_Url.StartsWith("file://") ? m_Url.Substring(7) : m_Url;
				AssetBundle bundle;
				return AssetBundle.s_Files.TryGetValue(Path.GetFullPath(path), out bundle) ? bundle : null;
			}
		}
	}

	public class AssetBundle : Object
	{
		internal static readonly Dictionary<string, AssetBundle> s_Files = new Dictionary<string, AssetBundle>();
		internal Object[] m_Assets;
		public string[] GetAllAssetNames() { return m_Assets.Select(a => a.name.ToLowerInvariant()).ToArray(); }
		public AssetBundleRequest LoadAssetAsync<T>(string name)
		{
			return new AssetBundleRequest { m_Done = true, m_Progress = 1f, asset = m_Assets.FirstOrDefault(a => a is T && a.name.ToLowerInvariant() == name.ToLowerInvariant()) };
		}
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
