using System;
using System.IO;
using UnityEngine;

// A fresh program on its own saved-state folder, and restarts of it, through the host's scene.
public static class Fresh
{
	// Points the stand-ins at a new empty folder (a first launch) and starts the host.
	public static string Launch(int seed = 0)
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir + "/persistent");
		Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", dir + "/streaming");
		Host.Start(seed);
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
}
