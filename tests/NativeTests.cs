using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

// Job 17: Native's storage, files and haptics, through the iOS plugin and engine stand-ins.
public class NativeTests
{
	[DllImport("__Internal", CallingConvention = CallingConvention.Cdecl)]
	static extern void _StandInSetDataFolder(string folder);

	// A fresh program whose PlayerPrefs, keychain and files live in a new temp folder.
	static string Start()
	{
		string dir = Fresh.Folder("native");
		_StandInSetDataFolder(dir + "/persistent");
		StandIn.Reset();
		return dir;
	}

	[Fact]
	public void Job17_StorageFilesAndHapticsOutliveARestart()
	{
		string dir = Start();
		Native.SetKeychainString("player", "ana");
		Native.SetKeychainInt("coins", 42);
		Native.SetKeychainBool("sound", true);
		Assert.True(Native.GetFirstLaunch());
		Assert.False(Native.GetFirstLaunch());

		Assert.Null(Native.ReadFileText("save.txt"));
		Native.WriteFileText("save.txt", "hello");
		Native.WriteFileBytes("pic.png", new byte[] { 1, 2, 3 });
		// A saved file reads back under its name.
		Assert.Equal("hello", Native.ReadFileText("save.txt"));
		Assert.Equal("hello", File.ReadAllText(dir + "/persistent/save.txt"));
		Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(dir + "/persistent/pic.png"));

		// The Java lookups are made once at most; each call asks for the haptic.
		Native.HapticFeedback(0);
		Native.HapticFeedback(1);
		Assert.Equal(2, Fresh.Count("Call performHapticFeedback"));
		Assert.True(Fresh.Count("GetStatic VIRTUAL_KEY") <= 1);

		StandIn.Reset();
		Assert.Equal("ana", Native.GetKeychainString("player"));
		Assert.Equal(42, Native.GetKeychainInt("coins", 0));
		Assert.True(Native.GetKeychainBool("sound", false));
		Assert.False(Native.GetFirstLaunch());
	}

	[Fact]
	public void StoredValuesReadBackByTheirRules()
	{
		Start();
		// No value: null string, the defaults for ints and bools.
		Assert.Null(Native.GetKeychainString("none"));
		Assert.Equal(7, Native.GetKeychainInt("none", 7));
		Assert.True(Native.GetKeychainBool("none", true));
		// The keychain buffer is sized in UTF-8 bytes, not characters.
		Native.SetKeychainString("name", "Zoë ✓ 球");
		Assert.Equal("Zoë ✓ 球", Native.GetKeychainString("name"));
		// A stored int other than 1 reads as false whatever the default.
		Native.SetKeychainInt("flag", 2);
		Assert.False(Native.GetKeychainBool("flag", true));
	}
}
