// The start: does the host's part of Unity's player for the game's code (see README.md).
using System;
using System.IO;
using UnityEngine;

namespace Echoes.Example
{
	public static class Program
	{
		/// <summary>Registers the build scenes, loads build index 0 and runs the typed commands of
		/// standard input; with none it boots to the main menu and prints the screen.</summary>
		public static void Main()
		{
			if(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ECHOES_DATA_PATH")))
				Environment.SetEnvironmentVariable("ECHOES_DATA_PATH", Path.Combine(Directory.GetCurrentDirectory(), "EchoesData"));
			Directory.CreateDirectory(Application.dataPath);
			Host.Reset();
			Scenes.Register();
			Host.Start();
			if(!Driver.Run(Console.In, Console.Out))
				Driver.Run(new StringReader("wait " + Driver.BootSeconds + "\nscreen"), Console.Out);
		}
	}
}
