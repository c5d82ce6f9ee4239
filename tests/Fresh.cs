using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

// A fresh program on its own saved-state folder, and restarts of it, through the host's scene;
// with the readers and the player's moves the scene tests share.
public static class Fresh
{
	// Points the stand-ins at a new empty folder named from prefix; returns the folder.
	public static string Folder(string prefix)
	{
		string dir = Path.Combine(Path.GetTempPath(), prefix + "-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir + "/persistent");
		return dir;
	}

	// Points the stand-ins at a new empty folder (a first launch) and starts the host.
	public static string Launch(int seed = 0)
	{
		string dir = Folder("game");
		Host.Start(seed);
		return dir;
	}

	// A first launch, waited until the start button is up.
	public static string Menu()
	{
		string dir = Launch();
		Host.Run("wait 1");
		return dir;
	}

	// Starts the program again on the same folder; the launch then runs for the start button.
	public static void Restart(int seed = 0)
	{
		Host.Start(seed);
	}

	// True when a line containing text was printed since the program started.
	public static bool Printed(string text)
	{
		return StandIn.Printed.Exists(l => l.Contains(text));
	}

	// How many printed lines contain text.
	public static int Count(string text) => StandIn.Printed.Count(l => l.Contains(text));

	// The named text on the screen, or null when it isn't shown.
	public static string Text(string screen, string name)
	{
		var m = Regex.Match(screen, "text " + name + ": (.*)");
		return m.Success ? m.Groups[1].Value : null;
	}

	// A platform's place on the ring, in degrees.
	public static float Ring(PlatformController p) => (float) (Math.Atan2(p.GetLocalPos().y, p.GetLocalPos().x) * 180 / Math.PI);

	// The score text's number, read as the screen shows it, but without printing the screen.
	public static int Score() => int.Parse(Scene.Get<Text>(Host.Menu, "scoreText").text);

	// Picks a circle (opening the challenges panel first unless it is out) and starts its level.
	public static string StartLevel(int circle, bool open = true)
	{
		if (open) Host.Run("tap challengesButton");
		Host.Run("tap circle " + circle);
		Host.Run("tap levelStartButton");
		Host.Run("wait 1");
		return Host.Run("tap startButton");
	}

	// Plays by the screen's steering hint until stop() or the time is up; a nudge lands the ball
	// beside a spot instead of on it. Returns the score each landing gave.
	public static List<int> Steer(float seconds, Func<bool> stop = null, float nudge = 0f)
	{
		var steps = new List<int>();
		int score = Score();
		for (int f = 0; f < seconds * 60 && (stop == null || !stop()); f += 6)
		{
			// The screen's 3D-view line alone (the whole screen costs more to print than a frame).
			string view = Host.View();
			var m = Regex.Match(view, @"steer: drag (-?[\d.]+)");
			float x = m.Success ? float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0f;
			// The next platform: its angle and its spot's, when it has one.
			var next = Regex.Matches(view, @"\| ([+-]?\d+)° z(-?[\d.]+)( spot([+-]?\d+)°)?").Cast<Match>()
				.FirstOrDefault(n => float.Parse(n.Groups[2].Value, CultureInfo.InvariantCulture) > 0.05f);
			if (nudge != 0f && next != null && next.Groups[4].Success)
				x -= int.Parse(next.Groups[1].Value) >= int.Parse(next.Groups[4].Value) ? nudge : -nudge;
			if (Math.Abs(x) > 0.02f) { Host.Drag(x); f += 6; }
			else Host.Wait(0.1f);
			if (Score() != score) { steps.Add(Score() - score); score = Score(); }
		}
		return steps;
	}
}
