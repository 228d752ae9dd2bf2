// The typed commands that drive the game, one a line, for the program and the tests alike.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Echoes.Example
{
	/// <summary>
	/// wait S | key KEY [S] | click NAME [DX DY] | clickat X Y | screen | quit. Keys are Unity
	/// KeyCode names, held S seconds (else tapped); a click puts the mouse on the named active
	/// object's screen position (plus DX, DY pixels of a 1920x1080 screen) or on the world
	/// position X, Y, and taps the left button.
	/// </summary>
	public static class Driver
	{
		/// <summary>Seconds from the launch until the main menu has fully faded in.</summary>
		public const int BootSeconds = 20;

		/// <summary>Runs the commands until the input ends, quit, or the game quits; returns
		/// whether there was any command.</summary>
		public static bool Run(TextReader input, TextWriter output)
		{
			bool any = false;
			string line;
			while(!Host.quit && (line = input.ReadLine()) != null)
			{
				string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if(w.Length == 0 || w[0].StartsWith("#"))
					continue;
				any = true;
				if(w[0] == "quit")
					break;
				try { Execute(w, output); }
				catch(Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
				{
					output.WriteLine("? " + line + " (" + e.Message + ")");
				}
			}
			return any;
		}

		static void Execute(string[] w, TextWriter output)
		{
			switch(w[0])
			{
			case "wait":
				Host.Run(Number(w[1]));
				break;
			case "key":
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
				Host.KeyDown(key);
				Host.Run(w.Length > 2 ? Number(w[2]) : Host.frameTime);
				Host.KeyUp(key);
				Host.Step(2);
				break;
			case "click":
				GameObject target = Host.objects.FirstOrDefault(o => o.name == w[1] && o.activeInHierarchy);
				if(target == null)
					throw new ArgumentException("no active object named " + w[1]);
				Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position);
				if(w.Length > 3)
					point += new Vector3(Number(w[2]) * Screen.width / 1920f, Number(w[3]) * Screen.height / 1080f, 0f);
				Click(point);
				break;
			case "clickat":
				Click(Camera.main.WorldToScreenPoint(new Vector3(Number(w[1]), Number(w[2]), 0f)));
				break;
			case "screen":
				output.Write(Host.DumpScreen());
				output.WriteLine("--");
				break;
			default:
				throw new ArgumentException("unknown command");
			}
		}

		static void Click(Vector3 point)
		{
			Host.Click(point);
			Host.Step(3);
		}

		static float Number(string s)
		{
			return float.Parse(s, CultureInfo.InvariantCulture);
		}
	}
}
