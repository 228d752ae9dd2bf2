/*
 * Stores the five profile slots in Steam Remote Storage as UTF-32 XML files named profile1.sav to
 * profile5.sav, taking 0-based slot indices.
 */
using UnityEngine;
using System.Text;
using System.Xml.Linq;
using Steamworks;

namespace Echoes
{
	public static class SteamCloudsaves
	{
		private const string _ProfileName = "profile";
		private const string _Suffix = ".sav";

		//Get the saves in the structure used by the save game manager
		public static XElement[] GetProfiles()
		{
			XElement[] results = new XElement[5];
			for(int i = 0; i < results.Length; ++i)
			{
				string path = _ProfileName + (i + 1) + _Suffix;
				
				if(SteamRemoteStorage.FileExists(path))
				{
					try
					{
						byte[] file = new byte[SteamRemoteStorage.GetFileSize(path)];
						SteamRemoteStorage.FileRead(path, file, file.Length);
						// A file that fails to read or parse is logged and its slot left null, so
						// SaveGameManager treats it as empty.
						results[i] = XElement.Parse(Encoding.UTF32.GetString(file));
					}
					catch (System.Exception e)
					{
						Debug.LogError("Failed to read file: " + e.ToString());
					}
				}
			}

			return results;
		}

		public static void WriteProfiles(XElement[] profiles)
		{
			for(int i = 0; i < profiles.Length; ++i)
			{
				// Empty slots are skipped, leaving any existing cloud file in place.
				if(profiles[i] != null) WriteProfile(profiles[i], i);
			}
		}

		public static void WriteProfile(XElement profile, int index)
		{
			string path = _ProfileName + (index + 1) + _Suffix;

			if(SteamRemoteStorage.FileExists(path))
			{
				// An existing file is deleted before the new bytes are written.
				SteamRemoteStorage.FileDelete(path);
			}

			byte[] file = Encoding.UTF32.GetBytes(profile.ToString());
			SteamRemoteStorage.FileWrite(path, file, file.Length);
		}

		public static void DeleteProfile(int index)
		{
			string path = _ProfileName + (index + 1) + _Suffix;

			if(SteamRemoteStorage.FileExists(path))
			{
				SteamRemoteStorage.FileDelete(path);
			}
		}
	}
}
