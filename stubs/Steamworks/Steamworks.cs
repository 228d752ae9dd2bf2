// Stand-in for Steamworks.NET and its SteamManager script: not Steam itself.
// Steam is present only when the ECHOES_STEAM_DIR setting names a folder; that folder then
// holds the remote storage files and the achievements that were set and stored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Steamworks;

/// <summary>Starts the stand-in's Steam and delivers its queued callbacks once a frame.</summary>
public class SteamManager : MonoBehaviour
{
	public static bool Initialized
	{
		get { return SteamClient.folder != null; }
	}

	private void Update()
	{
		SteamClient.RunCallbacks();
	}
}

namespace Steamworks
{
	/// <summary>The stand-in's client state: the folder and the queued callbacks.</summary>
	internal static class SteamClient
	{
		public const uint AppID = 480;
		internal static readonly List<Action> s_Queue = new List<Action>();
		internal static readonly Dictionary<Type, Delegate> s_Handlers = new Dictionary<Type, Delegate>();

		public static string folder
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("ECHOES_STEAM_DIR");
				return string.IsNullOrEmpty(dir) || !Directory.Exists(dir) ? null : dir;
			}
		}

		public static void RunCallbacks()
		{
			Action[] queued = s_Queue.ToArray();
			s_Queue.Clear();
			foreach(Action a in queued)
			{
				a();
			}
		}

		public static void Post<T>(T data)
		{
			s_Queue.Add(() =>
			{
				Delegate handler;
				if(s_Handlers.TryGetValue(typeof(T), out handler))
				{
					((Callback<T>.DispatchDelegate)handler)(data);
				}
			});
		}
	}

	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2,
	}

	public struct AppId_t
	{
		public uint m_AppId;

		public static explicit operator uint(AppId_t id)
		{
			return id.m_AppId;
		}
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		public static Callback<T> Create(DispatchDelegate func)
		{
			SteamClient.s_Handlers[typeof(T)] = func;
			return new Callback<T>();
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return new AppId_t { m_AppId = SteamClient.AppID };
		}
	}

	/// <summary>Achievements kept as one name a line in the folder's achievements file.</summary>
	public static class SteamUserStats
	{
		private static readonly HashSet<string> s_Pending = new HashSet<string>();

		private static string file
		{
			get { return Path.Combine(SteamClient.folder, "achievements.txt"); }
		}

		private static HashSet<string> stored
		{
			get { return new HashSet<string>(File.Exists(file) ? File.ReadAllLines(file) : new string[0]); }
		}

		public static bool RequestCurrentStats()
		{
			SteamClient.Post(new UserStatsReceived_t { m_nGameID = SteamClient.AppID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool GetAchievement(string name, out bool achieved)
		{
			achieved = s_Pending.Contains(name) || stored.Contains(name);
			return true;
		}

		public static bool SetAchievement(string name)
		{
			s_Pending.Add(name);
			return true;
		}

		public static bool StoreStats()
		{
			File.WriteAllLines(file, stored.Union(s_Pending).ToArray());
			s_Pending.Clear();
			return true;
		}
	}

	/// <summary>Remote storage: files in the stand-in's folder.</summary>
	public static class SteamRemoteStorage
	{
		private static string PathOf(string name)
		{
			return Path.Combine(SteamClient.folder, name);
		}

		public static bool FileExists(string name)
		{
			return File.Exists(PathOf(name));
		}

		public static int GetFileSize(string name)
		{
			return (int)new FileInfo(PathOf(name)).Length;
		}

		public static int FileRead(string name, byte[] data, int count)
		{
			byte[] all = File.ReadAllBytes(PathOf(name));
			int n = Math.Min(count, all.Length);
			Array.Copy(all, data, n);
			return n;
		}

		public static bool FileWrite(string name, byte[] data, int count)
		{
			File.WriteAllBytes(PathOf(name), data.Take(count).ToArray());
			return true;
		}

		public static bool FileDelete(string name)
		{
			File.Delete(PathOf(name));
			return true;
		}
	}
}
