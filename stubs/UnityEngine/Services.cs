// Stand-in for Unity's platform services: PlayerPrefs (a file), Application folders, Debug, Screen,
// Input touches, ColorUtility, WWW, the Android bridge, Unity Ads and the device calls, which print.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	// Kept in persistentDataPath/playerprefs.txt, one "type<TAB>key<TAB>value" line each, written on each change.
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> prefs;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

		private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }

		private static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length) { i++; sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i]); }
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}

		private static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return prefs;
				foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
				{
					var parts = line.Split('\t');
					if (parts.Length != 3) continue;
					var value = Unescape(parts[2]);
					prefs[Unescape(parts[1])] = parts[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture)
						: parts[0] == "f" ? float.Parse(value, CultureInfo.InvariantCulture) : (object) value;
				}
				return prefs;
			}
		}

		// Stand-in only: forget the loaded values, so the next use re-reads them from the current folder.
		public static void StandInReset() { prefs = null; }

		private static T Get<T>(string key, T defaultValue) { return Prefs.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }

		private static void Set(string key, object value) { Prefs[key] = value; Save(); }

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Set(key, value); }

		private static void Save()
		{
			var sb = new StringBuilder();
			foreach (var kv in Prefs)
			{
				var type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				var value = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
		}
	}

	public static class Application
	{
		// The folder comes from an environment variable, read each time, and is created if missing.
		private static string Folder(string variable, string fallback)
		{
			var path = Environment.GetEnvironmentVariable(variable);
			if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "save", fallback);
			Directory.CreateDirectory(path);
			return path;
		}

		public static string persistentDataPath { get { return Folder("UNITY_PERSISTENT_DATA_PATH", "persistent"); } }

		public static void OpenURL(string url) { StandIn.Print("Application.OpenURL: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { StandIn.Print(Convert.ToString(message)); }
	}

	public static class Handheld
	{
		public static void Vibrate() { StandIn.Print("Handheld.Vibrate"); }
	}

	public static class Social
	{
		public static void ShowLeaderboardUI() { StandIn.Print("Social.ShowLeaderboardUI"); }
	}

	public static class Screen
	{
		public static int width { get; } = 1080;
		public static int height { get; } = 1920;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		private static Touch[] current = new Touch[0];

		public static int touchCount { get { return current.Length; } }
		public static Touch[] touches { get { return (Touch[]) current.Clone(); } }
		public static Touch GetTouch(int index) { return current[index]; }

		// Stand-in only: the touches of the frames from now on.
		public static void SetTouches(params Touch[] touches) { current = (Touch[]) touches.Clone(); }

		// Stand-in only: no touches.
		public static void StandInReset() { current = new Touch[0]; }
	}

	public static class ColorUtility
	{
		private static readonly Dictionary<string, string> names = new Dictionary<string, string>
		{
			{"red", "#ff0000"}, {"cyan", "#00ffff"}, {"aqua", "#00ffff"}, {"blue", "#0000ff"}, {"darkblue", "#0000a0"},
			{"lightblue", "#add8e6"}, {"purple", "#800080"}, {"yellow", "#ffff00"}, {"lime", "#00ff00"},
			{"fuchsia", "#ff00ff"}, {"magenta", "#ff00ff"}, {"white", "#ffffff"}, {"silver", "#c0c0c0"},
			{"grey", "#808080"}, {"gray", "#808080"}, {"black", "#000000"}, {"orange", "#ffa500"},
			{"brown", "#a52a2a"}, {"maroon", "#800000"}, {"green", "#008000"}, {"olive", "#808000"},
			{"navy", "#000080"}, {"teal", "#008080"},
		};

		// "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a colour name; otherwise false with color left default.
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = default(Color);
			if (htmlString == null) return false;
			if (names.TryGetValue(htmlString.ToLowerInvariant(), out var hex)) htmlString = hex;
			if (htmlString.Length < 4 || htmlString[0] != '#') return false;
			var digits = htmlString.Substring(1);
			if (digits.Length == 3 || digits.Length == 4)
			{
				var sb = new StringBuilder();
				foreach (var c in digits) sb.Append(c).Append(c);
				digits = sb.ToString();
			}
			if (digits.Length == 6) digits += "ff";
			if (digits.Length != 8 || !uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var v)) return false;
			color = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
			return true;
		}
	}

	// A download: file:// is read at once, http(s) fetched in the background; one that fails has no data.
	// A coroutine that yields it resumes once isDone.
	public class WWW : IDisposable
	{
		private static readonly HttpClient client = new HttpClient();
		private volatile bool done;
		private byte[] data;

		public bool isDone { get { return done; } }

		public WWW(string url)
		{
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				try { data = File.ReadAllBytes(new Uri(url).LocalPath); }
				catch (Exception) { }
				done = true;
			}
			else if (url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
				Task.Run(() => Fetch(url));
			else
				done = true;
		}

		private async Task Fetch(string url)
		{
			try
			{
				using (var response = await client.GetAsync(url))
				{
					data = await response.Content.ReadAsByteArrayAsync();
				}
			}
			catch (Exception) { }
			done = true;
		}

		public void LoadImageIntoTexture(Texture2D texture) { texture.LoadImage(data); }

		public void Dispose() { }
	}

	// The Android bridge on a device that isn't there: each question is printed; objects come back as new
	// stand-in objects, bools as true, everything else as default.
	public class AndroidJavaObject
	{
		private readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		private T Answer<T>(string what, string name, object[] args)
		{
			StandIn.Print("Android: " + className + " " + what + " " + name + (args.Length > 0 ? "(" + string.Join(", ", args) + ")" : ""));
			if (typeof(T) == typeof(AndroidJavaObject)) return (T) (object) new AndroidJavaObject(className + "." + name);
			if (typeof(T) == typeof(bool)) return (T) (object) true;
			return default(T);
		}

		public T GetStatic<T>(string fieldName) { return Answer<T>("GetStatic", fieldName, new object[0]); }
		public T Get<T>(string fieldName) { return Answer<T>("Get", fieldName, new object[0]); }
		public T Call<T>(string methodName, params object[] args) { return Answer<T>("Call", methodName, args); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

namespace UnityEngine.iOS
{
	public static class Device
	{
		public static bool RequestStoreReview() { StandIn.Print("Device.RequestStoreReview"); return true; }
	}
}

namespace UnityEngine.Assertions
{
	// LevelWithColor imports this namespace but calls none of its members.
	public static class Assert { }
}

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	// Always ready; each ad is printed and reported as watched at once.
	public static class Advertisement
	{
		public static bool IsReady(string placementId) { return true; }

		public static void Show(string placementId, ShowOptions options)
		{
			StandIn.Print("Advertisement.Show " + placementId);
			if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
		}
	}
}
