using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Hosting;

// Does Unity's part and no more: loads the start scene (the object with the start class, and its camera), then the player loop until the
// application quits (or for the number of frames given on the command line). What a user types on standard input goes
// to the stand-in's Input, one command a line:
//   key <KeyCode>       a key pressed this frame (e.g. key Escape, key Return); keys joined by + are pressed together (key LeftControl+LeftAlt+S)
//   text <characters>   characters typed (into Input.inputString, and an open touch-screen keyboard)
//   click <x> <y>       a mouse click at screen coordinates
//   touch <x> <y>       a touch at screen coordinates
//   down <x> <y>        a finger put down at screen coordinates and held; move <x> <y> moves it, up lifts it (a drag)
//   wait <frames>       let that many frames pass before the next command
//   quit                Application.Quit
static class Program
{
	const float FrameTime = 1f / 30f;

	static int Main(string[] args)
	{
		// Without an argument the loop runs until quit. At 30 frames per second, int.MaxValue
		// frames is far longer than any run.
		int maxFrames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
		// BOUT2_ROOT overrides the data root. Otherwise the root is the nearest directory, from
		// the executable's directory upward, that holds Game.csproj.
		string root = Environment.GetEnvironmentVariable("BOUT2_ROOT") ?? FindRoot();
		Engine.PersistentDataPath = root;
		Engine.DataPath = Path.Combine(root, "Data");
		Engine.ResourcesPath = Path.Combine(root, "Data", "Resources");

		BlockingCollection<string> commands = new BlockingCollection<string>();
		// ReadLine blocks, so standard input is read on its own thread and the frame loop never
		// waits for typing. The BlockingCollection hands each line across to the main thread.
		Thread reader = new Thread(() => { string line; while ((line = Console.In.ReadLine()) != null) commands.Add(line); });
		// A background thread does not keep the process alive while it is blocked in ReadLine
		// after Main returns.
		reader.IsBackground = true;
		reader.Start();

		// the start scene (Data/Levels/start.unity.xml): the device's OBB plug-in (a stand-in), the start script, the camera
		Application.LoadLevel("start");
		int wait = 0;
		// The frame pause is 1000 / 30, truncated to 33 ms. With BOUT2_FAST set to any value there
		// is no pause, but the engine still gets FrameTime per frame, so game time is unchanged.
		int pace = Environment.GetEnvironmentVariable("BOUT2_FAST") != null ? 0 : (int)(FrameTime * 1000);
		for (int frame = 0; frame < maxFrames && !Engine.QuitRequested; frame++) {
			string command;
			// At most one command is taken per frame; commands typed meanwhile stay queued.
			if (wait > 0) wait--;
			else if (commands.TryTake(out command)) wait = Feed(command);
			Engine.Frame(FrameTime);
			Thread.Sleep(pace);
		}
		return 0;
	}

	static int Feed(string command)
	{
		// A blank line returns 0 and is not echoed.
		string[] words = command.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return 0;
		Console.WriteLine("> " + command.Trim());
		switch (words[0]) {
			case "key":
				if (words.Length < 2) { Console.WriteLine("usage: key <KeyCode>"); break; }
				// Key names are matched ignoring case. An unknown name is reported and the other
				// keys in the same line are still pressed.
				foreach (string key in words[1].Split('+')) { KeyCode code; if (Enum.TryParse(key, true, out code)) InputFeed.KeyDown(code); else Console.WriteLine("unknown key: " + key); }
				break;
			// The raw line is used rather than words, so spaces inside the text survive. For "text
			// a b", Substring(4) drops "text", TrimStart drops the gap, and "a b" is typed.
			case "text": InputFeed.Text(command.Trim().Substring(4).TrimStart()); break;
			case "click": InputFeed.Click(float.Parse(words[1]), float.Parse(words[2])); break;
			case "touch": InputFeed.Touch(float.Parse(words[1]), float.Parse(words[2])); break;
			case "down": InputFeed.TouchDown(float.Parse(words[1]), float.Parse(words[2])); break;
			case "move": InputFeed.TouchMove(float.Parse(words[1]), float.Parse(words[2])); break;
			case "up": InputFeed.TouchUp(); break;
			// For "wait 3", the next three frames only count down, and the following command is
			// taken on the fourth frame.
			case "wait": return int.Parse(words[1]);
			case "quit": Application.Quit(); break;
			default: Console.WriteLine("unknown command: " + words[0]); break;
		}
		return 0;
	}

	static string FindRoot()
	{
		string dir = AppDomain.CurrentDomain.BaseDirectory;
		while (dir != null && !File.Exists(Path.Combine(dir, "Game.csproj"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
		return dir ?? Directory.GetCurrentDirectory();
	}
}
