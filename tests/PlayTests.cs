using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 2, 3, 4, 7, 8, 9, 10 and 16 (with the record text and the finger height) played through the
// host's scene: taps, drags and waits, steering by the screen's hint.
public class PlayTests
{
	static float Pole(string screen) => float.Parse(Regex.Match(screen, @"pole ([+-]?\d+)°").Groups[1].Value, CultureInfo.InvariantCulture);

	[Fact]
	public void Job2_EndlessRoundScoresLandingsAndScrollsTheWorld()
	{
		Fresh.Menu();
		var laid = Host.Game.GetSpawnedPlatforms().Select(p => p.GetZPos()).ToList();
		string s = Host.Run("tap startButton");
		Assert.Equal("0", Fresh.Text(s, "scoreText"));
		Assert.Null(Fresh.Text(s, "title"));
		Assert.DoesNotContain("startButton", s);
		// The platforms were laid as the round moves them: they all start back by the same step.
		var moved = Host.Game.GetSpawnedPlatforms().Select((p, i) => laid[i] - p.GetZPos()).ToList();
		Assert.All(moved, m => Assert.Equal(moved[0], m, 4));
		var tube = Scene.Get<List<GameObject>>(Host.Game, "spawnedTubes")[0].transform;
		float tubeZ = tube.position.z;

		var steps = Fresh.Steer(3f);
		s = Host.Screen();
		// Each landing scores one (no spot yet), shown in the score text and over the platform.
		Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, steps);
		Assert.Equal("6", Fresh.Text(s, "scoreText"));
		Assert.Equal("+1", Fresh.Text(s, "plusText"));
		// The platforms move back one gap a landing: those behind z -15 go back to the pool and a new
		// one comes ahead for each landing. The tubes scroll with the round.
		var platforms = Host.Game.GetSpawnedPlatforms();
		Assert.All(platforms, p => Assert.InRange(p.GetZPos(), -15f, 20f));
		Assert.Equal(5, platforms.Count(p => p.GetZPos() > 1f));
		Assert.InRange(tube.position.z, tubeZ - 0.1f * 200, tubeZ - 0.1f * 170);
	}

	[Fact]
	public void Job3_DragTurnsThePoleClampedCoastingAndInverted()
	{
		Fresh.Menu();
		// Outside a round a drag leaves the pole.
		Assert.Equal(0f, Pole(Host.Run("drag 0.5")));
		Host.Run("tap startButton");
		// Half a screen width asks for 90 degrees; the pole coasts on after the finger lifts, then stops.
		float half = Pole(Host.Run("drag 0.5"));
		float coasted = Pole(Host.Run("wait 0.4"));
		Assert.InRange(half, 88f, 93f);
		Assert.InRange(coasted, half + 3f, half + 8f);
		Assert.Equal(coasted, Pole(Host.Run("wait 0.3")));

		// A whole width would be 180 degrees; no frame turns more than 20, so it comes short, either way.
		Fresh.Menu();
		Host.Run("tap startButton");
		Assert.InRange(Pole(Host.Run("drag 1")), 150f, 160f);
		Assert.InRange(Pole(Host.Run("drag -1")), -4f, 4f);

		Fresh.Menu();
		Host.Run("tap settingsButton");
		Host.Run("tap infoButton");
		Assert.Contains("(Invert Controls: ON)", Host.Run("tap invertControlsButton"));
		Host.Run("tap infoCloseButton");
		Host.Run("tap startButton");
		Assert.Equal(-half, Pole(Host.Run("drag 0.5")));
	}

	[Fact]
	public void Job4_SpotsRaiseTheStepAMissResetsItShootersRecolourMovingPlatformsSway()
	{
		Fresh.Menu();
		Host.Run("tap startButton");
		// The height of the next platform, laid before the spots below.
		Func<float> height = () => Scene.Get<Transform>(Host.Game.GetSpawnedPlatforms().First(p => p.GetZPos() > 1f), "platformInner").localScale.y;
		// Two spots hit: each raises the score a landing gives by one, and the platforms grow.
		var steps = Fresh.Steer(10f, () => Scene.Get<int>(Host.Game, "platformProgressionIndex") == 2);
		Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 1, 1, 2, 3 }, steps);
		Assert.Equal("+3", Fresh.Text(Host.Screen(), "plusText"));
		Host.Wait(0.3f);
		Assert.Equal(0.25f, height(), 3);
		// Landing beside the next spot puts the step back to one and the platforms down.
		Assert.Equal(new[] { 1 }, Fresh.Steer(3f, () => Fresh.Score() > 13, 0.07f));
		Assert.Equal("+1", Fresh.Text(Host.Screen(), "plusText"));
		Host.Wait(0.3f);
		Assert.Equal(0.15f, height(), 3);

		// A shooter hit sends a ball to each platform from its own on, which takes the next colour.
		Fresh.Steer(20f, () => Scene.Get<long>(Host.Game, "shooterHitCount") > 0);
		var platforms = Host.Game.GetSpawnedPlatforms().ToList();
		int hit = platforms.FindIndex(p => p.GetShooterEnabled());
		Func<PlatformController, Color> colour = p => Scene.Get<MeshRenderer>(p, "innerRenderer").material.color;
		var before = platforms.Select(colour).ToList();
		Fresh.Steer(1f);
		var after = platforms.Select(colour).ToList();
		Assert.Equal(before[hit - 1], after[hit - 1]);
		Assert.All(Enumerable.Range(hit, platforms.Count - hit), i => Assert.Equal(new Color(0.3f, 0.85f, 0.4f), after[i]));
		Assert.NotEqual(before[hit], after[hit]);

		// A moving platform sways about its place on the ring; the others stay.
		Fresh.Steer(20f, () => Host.Game.GetSpawnedPlatforms().Any(p => p.GetMovingEnabled()));
		var moving = Host.Game.GetSpawnedPlatforms().First(p => p.GetMovingEnabled());
		var still = Host.Game.GetSpawnedPlatforms().Last(p => !p.GetMovingEnabled());
		float stillAngle = Fresh.Ring(still);
		var angles = new List<float>();
		for (int i = 0; i < 10; i++, Host.Wait(0.1f)) angles.Add(Host.Wrap(Fresh.Ring(moving) - moving.GetAngle()));
		Assert.All(angles, a => Assert.InRange(a, -50f, 50f));
		Assert.True(angles.Max() - angles.Min() > 5f);
		Assert.Equal(stillAngle, Fresh.Ring(still));
	}

	[Fact]
	public void Job7_AChallengeWonIsSavedAndAFailedOneGoesBackToItsPanel()
	{
		Fresh.Menu();
		string s = Host.Run("tap challengesButton");
		Assert.Contains("challengesButton (0/50)", s);
		Assert.Contains("circle 1", s);
		Assert.DoesNotContain("circle 2", s);
		Assert.DoesNotContain("shopButton", s);
		s = Host.Run("tap circle 1");
		Assert.Equal(("#1", "bounce on 10 platforms"), (Fresh.Text(s, "levelTitle"), Fresh.Text(s, "levelDescription")));
		s = Host.Run("tap levelCancelButton");
		Assert.Null(Fresh.Text(s, "levelTitle"));
		Assert.Contains("circle 1", s);

		Host.Run("tap circle 1");
		Host.Run("tap levelStartButton");
		s = Host.Run("wait 1");
		Assert.Equal("bounce on 10 platforms", Fresh.Text(s, "levelMenuTitle"));
		Assert.Contains("fill progressMask: 0%", Host.Run("tap startButton"));
		Fresh.Steer(2.6f);
		Assert.Contains("fill progressMask: 50%", Host.Screen());
		Fresh.Steer(10f, () => Scene.Get<Text>(Host.Menu, "levelFailText").gameObject.activeSelf);
		Assert.Equal("COMPLETE!", Fresh.Text(Host.Screen(), "levelFailText"));
		s = Host.Run("wait 2");
		Assert.Contains("challengesButton (1/50)", s);
		Assert.Contains("circle 2", s);

		// Saved: the next launch counts it. Level 2, its ball falling off: FAIL, then its panel again.
		Fresh.Restart();
		Assert.Contains("challengesButton (1/50)", Host.Run("wait 1"));
		Fresh.StartLevel(2);
		Host.Run("drag 0.5");
		s = Host.Run("wait 1.5");
		Assert.Equal("FAIL", Fresh.Text(s, "levelFailText"));
		Assert.Contains("continueButton", s);
		Host.Run("tap continueButton");
		s = Host.Run("wait 1");
		Assert.Equal(("#2", "hit the spot on 5 platforms, miss none"), (Fresh.Text(s, "levelTitle"), Fresh.Text(s, "levelDescription")));
		Assert.Contains("challengesButton (1/50)", s);
		Assert.Contains("levelStartButton", s);
		s = Host.Run("tap levelCancelButton");
		Assert.Contains("circle 2", s);
		Assert.False(Native.GetKeychainBool(SaveKeys.ChallengesComplete + 1, false));
	}

	[Fact]
	public void Job8_AMilestoneUnlocksABallAndUseEquipsIt()
	{
		// A device with two games played: the third unlocks ball 3.
		Fresh.Launch();
		Native.SetKeychainInt(SaveKeys.LifetimeTotalGamesPlayed, 2);
		Fresh.Restart();
		Host.Run("wait 1");
		Host.Run("tap startButton");
		Host.Run("drag 0.5");
		string s = Host.Run("wait 2.5");
		Assert.Equal("new ball!", Fresh.Text(s, "unlockText"));
		Assert.Contains("view: (the game is hidden)", s);
		s = Host.Run("tap useButton");
		Assert.Null(Fresh.Text(s, "unlockText"));
		Assert.Contains("pole 0°", s);
		var balls = Scene.Get<GameObject[]>(Host.Player, "balls");
		Assert.True(balls[2].activeSelf && !balls[0].activeSelf);
		Assert.Contains("ball 3 (in use)", Host.Run("tap shopButton"));

		// Kept: ball 3 at the next launch, and its unlock isn't shown again.
		Fresh.Restart();
		s = Host.Run("wait 1");
		Assert.Null(Fresh.Text(s, "unlockText"));
		Assert.Contains("startButton", s);
		balls = Scene.Get<GameObject[]>(Host.Player, "balls");
		Assert.True(balls[2].activeSelf && !balls[0].activeSelf);
	}

	[Fact]
	public void Job9_TheShopChoosesAnUnlockedBallAndRefusesALockedOne()
	{
		// A device where ball 5 was unlocked before.
		Fresh.Launch();
		Native.SetKeychainBool(SaveKeys.BallsComplete + 4, true);
		Fresh.Restart();
		Host.Run("wait 1");
		string s = Host.Run("tap shopButton");
		Assert.Contains("ball 1 (in use), ball 2 (locked)", s);
		Assert.Contains("ball 5, ball 6 (locked)", s);
		Assert.Contains("view: (the game is hidden)", s);
		Assert.DoesNotContain("challengesButton", s);
		Assert.Contains("ball 1, ball 2 (locked), ball 3 (locked), ball 4 (locked), ball 5 (in use)", Host.Run("tap ball 5"));
		Assert.Contains("ball 5 (in use), ball 6 (locked)", Host.Run("tap ball 6"));
		s = Host.Run("tap shopButton");
		Assert.DoesNotContain("ball 5", s);
		Assert.Contains("startButton", s);
		var balls = Scene.Get<GameObject[]>(Host.Player, "balls");
		Assert.Equal(new[] { 4 }, Enumerable.Range(0, 18).Where(i => balls[i].activeSelf));

		Fresh.Restart();
		Host.Run("wait 1");
		balls = Scene.Get<GameObject[]>(Host.Player, "balls");
		Assert.Equal(new[] { 4 }, Enumerable.Range(0, 18).Where(i => balls[i].activeSelf));
		Assert.Contains("ball 5 (in use)", Host.Run("tap shopButton"));
		Assert.Equal("ball4", Host.Shop.GetCurrentBallSprite().name);
	}

	[Fact]
	public void Job10_SettingsTogglesSurviveARestartAndInfoOpensTheLinks()
	{
		Fresh.Menu();
		var sounds = Scene.Get<AudioSource>(Host.Menu, "clipPlayer").oneShots;
		string s = Host.Run("tap settingsButton");
		Assert.Contains("soundButton [sound-on], vibrateButton [vibrate-on]", s);
		// The tap's button sound.
		Assert.Single(sounds);
		Assert.Contains("soundButton [sound-off]", Host.Run("tap soundButton"));
		Assert.Contains("vibrateButton [vibrate-off]", Host.Run("tap vibrateButton"));
		Assert.False(Fresh.Printed("Handheld.Vibrate"));
		// Turned back on, it vibrates to say so.
		Assert.Contains("vibrateButton [vibrate-on]", Host.Run("tap vibrateButton"));
		Assert.True(Fresh.Printed("Handheld.Vibrate"));
		Host.Run("tap vibrateButton");
		Assert.Equal("Challenges / Coming Soon!", Fresh.Text(Host.Run("tap challengesSoonButton"), "recordText"));

		Assert.Contains("invertControlsButton (Invert Controls: OFF)", Host.Run("tap infoButton"));
		Assert.Contains("invertControlsButton (Invert Controls: ON)", Host.Run("tap invertControlsButton"));
		Host.Run("tap privacyPolicyButton");
		Host.Run("tap instagramButton");
		Assert.True(Fresh.Printed("Application.OpenURL: http://studio.example/terms/privacypolicy.html"));
		Assert.True(Fresh.Printed("Application.OpenURL: instagram://user?username=syrarogames"));
		Assert.DoesNotContain("invertControlsButton", Host.Run("tap infoCloseButton"));
		// With the sound off the buttons are silent.
		Assert.Single(sounds);

		Fresh.Restart();
		Host.Run("wait 1");
		Assert.Contains("soundButton [sound-off], vibrateButton [vibrate-off]", Host.Run("tap settingsButton"));
		Assert.Contains("(Invert Controls: ON)", Host.Run("tap infoButton"));
	}

	[Fact]
	public void Job16_MarketingFingerAndBackground()
	{
		string dir = Fresh.Menu();
		var finger = Scene.Get<Transform>(Host.Game, "fingerTransform");
		float start = finger.localPosition.y;
		Assert.Contains("fingerToggle (on)", Host.Run("tap fingerToggle on"));
		Assert.True(finger.gameObject.activeSelf);
		// The height is counted from the marker's height at start each time.
		Host.Run("tap fingerHeight 1.5");
		Assert.Equal(start + 1.5f, finger.localPosition.y, 4);
		Host.Run("tap fingerHeight 0.5");
		Assert.Equal(start + 0.5f, finger.localPosition.y, 4);
		Host.Run("tap fingerToggle");
		Assert.False(finger.gameObject.activeSelf);

		var background = Scene.Get<SpriteRenderer>(Host.Game, "backgroundSprite");
		Func<IEnumerable<bool>> tubesShown = () => Scene.Get<List<GameObject>>(Host.Game, "spawnedTubes").Select(t => t.GetComponentInChildren<MeshRenderer>().enabled);
		Assert.Contains("backgroundToggle (on)", Host.Run("tap backgroundToggle on"));
		Assert.True(background.gameObject.activeSelf);
		Assert.DoesNotContain(true, tubesShown());
		// A round and the restart after its death lay the tubes anew; their meshes stay hidden.
		Host.Run("tap startButton");
		Assert.Contains("best: ", Host.Run("wait 11"));
		Assert.DoesNotContain(true, tubesShown());
		// A 3x2 PNG from a file URL becomes the background's texture.
		byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAAEUlEQVR4nGP4z8DwH4YZkDkAm34L9XKwuTwAAAAASUVORK5CYII=");
		File.WriteAllBytes(dir + "/bg.png", png);
		Host.Run("tap loadBackgroundButton file://" + dir + "/bg.png");
		var texture = background.sprite.texture;
		Assert.Equal((3, 2), (texture.width, texture.height));
		Assert.Equal(png, texture.imageBytes);
		Host.Run("tap backgroundToggle");
		Assert.False(background.gameObject.activeSelf);
		Assert.DoesNotContain(false, tubesShown());
	}

	// The start button closes an open shop; the next tap starts the round.
	[Fact]
	public void StartClosesAnOpenShopThenStartsARound()
	{
		Fresh.Menu();
		Host.Run("tap shopButton");
		string s = Host.Run("tap startButton");
		Assert.DoesNotContain("ball 1", s);
		Assert.Contains("pole 0°", s);
		s = Host.Run("tap startButton");
		Assert.Equal("0", Fresh.Text(s, "scoreText"));
		Assert.DoesNotContain("startButton", s);
	}
}
