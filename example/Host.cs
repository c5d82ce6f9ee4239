// Unity's part, no more: build the scene, run the frames (60 a second), pass on taps and swipes, and
// print the screen (its texts, the buttons that can be tapped and a line for the 3D view).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
	[DllImport("__Internal")]
	static extern void _StandInSetDataFolder(string folder);

	// Clips that leave their object (and what is under it) out of sight.
	static readonly HashSet<string> HidingClips = new HashSet<string> { "text-shrink", "settings-out", "revive-fade-out",
		"continue-text-out", "challenges-button-pop-away", "challenges-button-pop-back-disappear", "shop-button-pop-away" };

	public static AppController App => Scene.App;
	public static GameController Game => Scene.Game;
	public static MenuController Menu => Scene.Menu;
	public static ChallengesController Challenges => Scene.Challenges;
	public static ShopController Shop => Scene.Shop;
	public static PlayerController Player => Scene.Player;
	public static Transform Pole => Scene.Pole;

	// A fresh program on the saved state in the stand-in's folders: the scene built and its first frame run.
	public static void Start(int seed = 0)
	{
		StandIn.Reset();
		UnityEngine.Random.InitState(seed);
		_StandInSetDataFolder(Application.persistentDataPath);
		Scene.Build();
		StandIn.Frame();
	}

	// One command (tap NAME [VALUE], drag DX, wait S); returns the screen after it.
	public static string Run(string command)
	{
		var parts = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		string message = null;
		try
		{
			switch (parts.Length == 0 ? "" : parts[0])
			{
				case "tap" when parts.Length > 1:
					message = Tap(parts[1], parts.Length > 2 ? parts[2] : null);
					break;
				case "drag" when parts.Length > 1:
					Drag(float.Parse(parts[1], CultureInfo.InvariantCulture));
					break;
				case "wait" when parts.Length > 1:
					Wait(float.Parse(parts[1], CultureInfo.InvariantCulture));
					break;
				default:
					return "commands: tap NAME [VALUE], drag DX (screen widths), wait S (seconds), quit";
			}
		}
		catch (FormatException) { return "not a number: " + command; }
		catch (Exception e) { message = "error: " + e.Message; }
		return (message == null ? "" : message + "\n") + Screen();
	}

	public static void Wait(float seconds)
	{
		for (int i = 0, n = Mathf.Max(1, (int)Math.Round(seconds * 60)); i < n; i++) StandIn.Frame();
	}

	static string Tap(string name, string value)
	{
		var named = Buttons().Where(b => b.name == name).ToList();
		var button = named.Count == 1 && (value == null || Scene.ValueHandlers.ContainsKey(named[0].gameObject))
			? named[0] : named.FirstOrDefault(b => Label(b) == value);
		if (button == null)
		{
			if (named.Count > 1) return "which " + name + "? " + string.Join(", ", named.Select(Label));
			return AllObjects().Any(g => g.name == name && g.GetComponent<Button>() != null)
				? name + (value == null ? "" : " " + value) + " can't be tapped now" : "no button " + name;
		}
		if (Scene.ValueHandlers.TryGetValue(button.gameObject, out var handler)) handler(value);
		else button.onClick.Invoke();
		StandIn.Frame();
		return null;
	}

	// One touch across dx screen widths, easing to a stop as a finger does, then lifted.
	public static void Drag(float dx)
	{
		const int steps = 10;
		float w = UnityEngine.Screen.width, y = UnityEngine.Screen.height * 0.5f, x0 = w * 0.5f - dx * w * 0.5f;
		Touch(TouchPhase.Began, x0, y);
		for (int i = 1; i <= steps; i++) Touch(TouchPhase.Moved, x0 + dx * w * Tools.Juice((float)i / steps, Tools.Flavor.SIN), y);
		Touch(TouchPhase.Ended, x0 + dx * w, y);
		Input.SetTouches();
		StandIn.Frame();
	}

	static void Touch(TouchPhase phase, float x, float y)
	{
		Input.SetTouches(new UnityEngine.Touch { fingerId = 0, phase = phase, position = new Vector2(x, y) });
		StandIn.Frame();
	}

	// The screen: the texts in sight, the buttons that can be tapped, the 3D view.
	public static string Screen()
	{
		var sb = new StringBuilder();
		foreach (var go in AllObjects().Where(Shown))
		{
			// Texts on buttons go with the button; a platform's texts show on the one the ball last left.
			var platform = go.GetComponentInParent<PlatformController>();
			if (go.GetComponentInParent<Button>() != null || platform != null && platform != Player.GetLastPlatform()) continue;
			var text = go.GetComponent<Text>()?.text ?? go.GetComponent<TextMesh>()?.text;
			if (!string.IsNullOrEmpty(text)) sb.Append("text ").Append(go.name).Append(": ").Append(text.Replace("\n", " / ")).Append('\n');
			var image = go.GetComponent<Image>();
			if (image != null && image.type == Image.Type.Filled) sb.AppendFormat("fill {0}: {1:0}%\n", go.name, image.fillAmount * 100);
		}
		var shared = AllObjects().Where(g => g.GetComponent<Button>() != null).GroupBy(g => g.name).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
		sb.Append("buttons: ").Append(string.Join(", ", Buttons().Select(b => Describe(b, shared.Contains(b.name))))).Append('\n');
		return sb.Append(View()).ToString();
	}

	static string Describe(Button b, bool shared)
	{
		var texts = Texts(b).ToList();
		var sprite = b.GetComponent<Image>()?.sprite;
		var s = b.name + (shared && texts.Count > 0 ? " " + texts[0] : "");
		var more = texts.Skip(shared ? 1 : 0).ToList();
		if (more.Count > 0) s += " (" + string.Join(", ", more) + ")";
		return sprite != null && sprite.name != "" ? s + " [" + sprite.name + "]" : s;
	}

	static string Label(Button b) => Texts(b).FirstOrDefault();

	static IEnumerable<string> Texts(Button b) =>
		Under(b.gameObject).Where(Shown).Select(g => g.GetComponent<Text>()).Where(t => t != null).Select(t => t.text);

	// The pole's angle; the ball's height; the next platforms from the ball: angle offset (positive is
	// anticlockwise), z distance, spot, shooter and moving marks; and the swipe that centres the next one.
	public static string View()
	{
		if (!Pole.gameObject.activeInHierarchy || !Player.gameObject.activeInHierarchy) return "view: (the game is hidden)";
		var ball = Player.transform.position;
		var sb = new StringBuilder();
		sb.AppendFormat(CultureInfo.InvariantCulture, "view: pole {0:+0;-0;0}°, ball {1:0.0} up", Wrap(Pole.eulerAngles.z), ball.y + 3f - Scene.BallRest);
		var platforms = Game.GetSpawnedPlatforms();
		if (platforms == null) return sb.ToString();
		float? aim = null;
		foreach (var p in platforms.Where(p => !p.GetRecycled() && p.gameObject.activeInHierarchy && p.GetZPos() - ball.z > -0.5f)
			.OrderBy(p => p.GetZPos()).Take(4))
		{
			float dz = p.GetZPos() - ball.z, off = Angle(p.GetPos());
			sb.AppendFormat(CultureInfo.InvariantCulture, " | {0:+0;-0;0}° z{1:0.0}", off, dz);
			var spot = Scene.Get<GameObject>(p, "spotObject");
			var shooter = Scene.Get<GameObject>(p, "shooterObject");
			float? target = null;
			if (p.GetSpotEnabled() && spot.activeSelf) sb.AppendFormat(" spot{0:+0;-0;0}°", target = Angle(p.GetSpotPos()));
			if (p.GetShooterEnabled() && shooter.GetComponent<SphereCollider>().enabled)
				sb.AppendFormat(" shooter{0:+0;-0;0}°", target = target ?? Angle(p.GetShooterPos()));
			if (p.GetMovingEnabled()) sb.Append(" moving");
			if (aim == null && dz > 0.05f) aim = target ?? off;
		}
		// A swipe of dx turns the pole by about dx * 360 * revolutions * 1.07: after release it coasts on
		// Drag's last step (1 - sin(0.45 pi) = 0.0123 of the swipe) times 0.85 / (1 - 0.85), 0.85 being the
		// scene's rotationDampening. Swipes over about 0.7 hit the cap of 20 degrees a frame and turn less.
		if (aim != null)
			sb.AppendFormat(CultureInfo.InvariantCulture, " | steer: drag {0:0.00}",
				-aim.Value / (360f * Scene.RevolutionsPerScreenWidth * 1.07f) * (App.controlsInverted ? -1 : 1));
		return sb.ToString();
	}

	static float Angle(Vector3 p) => Wrap(Mathf.Rad2Deg * (float)Math.Atan2(p.y, p.x) + 90f);

	public static float Wrap(float a) => (a % 360f + 540f) % 360f - 180f;

	// Active, enabled, interactable buttons in sight.
	static IEnumerable<Button> Buttons() =>
		AllObjects().Where(Shown).Select(g => g.GetComponent<Button>()).Where(b => b != null && b.enabled && b.interactable);

	static IEnumerable<GameObject> AllObjects() => StandIn.Roots.ToList().SelectMany(Under);

	static IEnumerable<GameObject> Under(GameObject go) =>
		new[] { go }.Concat(Enumerable.Range(0, go.transform.childCount).SelectMany(i => Under(go.transform.GetChild(i).gameObject)));

	// Active, and neither it nor a parent moved out of sight by the last clip played on it.
	static bool Shown(GameObject go)
	{
		for (var t = go.transform; t != null; t = t.parent)
		{
			var g = t.gameObject;
			var anim = g.GetComponent<Animation>();
			if (!g.activeSelf || anim != null && HidingClips.Contains(anim.lastPlayed)) return false;
			if (Scene.Panels.TryGetValue(g, out var panel)
				&& !panel.anim.played.LastOrDefault(c => panel.show.Contains(c) || panel.hide.Contains(c)).In(panel.show)) return false;
		}
		return true;
	}

	static bool In(this string s, string[] set) => s != null && set.Contains(s);
}

public static class Program
{
	public static void Main()
	{
		Host.Start(Environment.TickCount);
		Console.WriteLine(Host.Run("help"));
		Console.WriteLine(Host.Screen());
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			if (line.Trim().Length > 0) Console.WriteLine(Host.Run(line));
	}
}
