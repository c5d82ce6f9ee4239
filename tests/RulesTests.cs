using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules the jobs rest on: level goals and the shown score, unlock checks, the per-level
// platforms, colour zones, the progress bar with no distance, the challenge circles, the tube colour
// range and a missed spot in a point-goal level. Levels are numbered from 0, circles from 1.
public class RulesTests
{
	// A first launch, the given challenges saved as complete, then the program started again on it.
	static void Launch(params int[] complete)
	{
		Fresh.Launch();
		foreach (int i in complete) Native.SetKeychainBool(SaveKeys.ChallengesComplete + i, true);
		Fresh.Restart();
		Host.Run("wait 1");
	}

	// One bounce: the swipe the screen's hint gives, or one aimed `away` degrees off the next spot to
	// the far side of its platform; then frames until the ball lands.
	static string Land(float away = 0f)
	{
		string screen = Host.Screen();
		float drag = float.Parse(Regex.Match(screen, @"steer: drag (\S+)").Groups[1].Value, CultureInfo.InvariantCulture);
		if (away != 0f)
		{
			var m = Regex.Match(screen, @"([+-]?\d+)° z[1-9][\d.]* spot([+-]?\d+)°");
			float platform = float.Parse(m.Groups[1].Value), spot = float.Parse(m.Groups[2].Value);
			drag = -(platform + (platform >= spot ? away : -away)) / (360f * Scene.RevolutionsPerScreenWidth * 1.07f);
		}
		Host.Drag(drag);
		// Landed: the ball stops falling, bouncing up again or resting.
		bool falling = false;
		float y = Host.Player.transform.position.y;
		for (int i = 0; i < 90; i++)
		{
			StandIn.Frame();
			float now = Host.Player.transform.position.y;
			if (falling && now >= y) break;
			falling = now < y;
			y = now;
		}
		return Host.Screen();
	}

	// A swipe that turns the pole well off the next platform, then the round's end.
	static string Miss()
	{
		Host.Run("drag 0.4");
		return Host.Run("wait 3");
	}

	static int Number(string screen, string pattern) => int.Parse(Regex.Match(screen, pattern).Groups[1].Value);

	[Fact]
	public void PointLevelCapsTheShownScoreAndFinishesOnTheLandingAfterItsGoal()
	{
		Launch(0, 1);
		Assert.Contains("text pointsGoalText: /50", Fresh.StartLevel(3));
		string s = Host.Screen(), before = s;
		while (!s.Contains("pointsScoredText: 50") && !s.Contains("COMPLETE!") && Time.time < 30f)
		{
			before = s;
			s = Land();
		}
		// The landing that passed 50 shows 50, not its own sum, and the level goes on.
		Assert.Contains("text pointsScoredText: 50", s);
		Assert.True(Number(before, @"pointsScoredText: (\d+)") + Number(s, @"plusText: \+(\d+)") > 50);
		Assert.DoesNotContain("COMPLETE!", s);
		Assert.Contains("text levelFailText: COMPLETE!", Land());
	}

	[Fact]
	public void PointGoalLevelSpotsEveryPlatformFinishesOnItsCountAndEndsOnAMissedSpot()
	{
		Launch(0);
		Fresh.StartLevel(2);
		// A spot on every platform but the first and the finish line after the goal of 5.
		Assert.Equal(new[] { false, true, true, true, true, true, false, true },
			Host.Game.GetSpawnedPlatforms().Select(p => p.GetSpotEnabled()));
		for (int i = 1; i <= 5; i++) Assert.DoesNotContain("COMPLETE!", Land());
		// The sixth landing, on the finish line, is the one that sees the count of 5.
		Assert.Contains("text levelFailText: COMPLETE!", Land());

		// Again, landing on the first platform off its spot: the level is failed at once.
		Host.Run("wait 2");
		Fresh.StartLevel(2, false);
		// The ball lands within 20° of the platform's middle, its spot still up.
		Assert.Matches(@"ball -?0\.0 up \| [+-]?1?\d° z0\.0 spot", Land(15f));
		Assert.Contains("text levelFailText: FAIL", Host.Run("wait 0.4"));
	}

	[Fact]
	public void Levels21And42LayNoSpotsAnd42KeepsItsOwnSpeed()
	{
		Launch(20, 41);
		foreach (int circle in new[] { 22, 43 })
		{
			if (circle == 43)
			{
				Fresh.Restart();
				Host.Run("wait 1");
			}
			Fresh.StartLevel(circle);
			// Past the point where the spot count would have laid one (5 to 14 platforms in).
			for (int i = 0; i < 7; i++) Assert.DoesNotContain("spot", Land());
			Assert.DoesNotContain(Host.Game.GetSpawnedPlatforms(), p => p.GetSpotEnabled());
		}
		// Level 42 bounces on its own start speed; back in the endless game the endless speed holds.
		Assert.Equal(0.2f, Host.Game.currentPlatformSpeed);
		Assert.Contains("text levelFailText: FAIL", Miss());
		Host.Run("tap continueButton");
		Host.Run("wait 1");
		Assert.Equal(0.25f, Host.Game.currentPlatformSpeed);
	}

	[Fact]
	public void EachCheckShowsOneUnlockAndMovesItsBaselines()
	{
		Fresh.Launch();
		Native.SetKeychainInt(SaveKeys.BestScore, 499);
		Fresh.Restart();
		Host.Run("wait 1");
		Host.Run("tap startButton");
		// The best score a 1000-point round leaves (out of a test's reach by play): 500 and 1000 at once.
		Host.App.bestScore = 1000;
		Assert.Contains("text unlockText: new ball!", Miss());
		Assert.True(Native.GetKeychainBool(SaveKeys.BallsComplete + 6, false));
		Assert.False(Native.GetKeychainBool(SaveKeys.BallsComplete + 7, false));
		Host.Run("tap useButton");

		// The next round's end shows the waiting one; the crossed milestones are not counted again.
		Host.Run("wait 1");
		Host.Run("tap startButton");
		Assert.Contains("text unlockText: new ball!", Miss());
		Assert.True(Native.GetKeychainBool(SaveKeys.BallsComplete + 7, false));
		Assert.Empty(Scene.Get<List<int>>(Host.Game, "indicesToUnlock"));
	}

	// A games-played unlock left waiting behind another used to be queued again by the next check (its
	// ball wasn't unlocked yet) and shown a second time after it was used; GameController mends that.
	[Fact]
	public void AWaitingUnlockIsShownOnce()
	{
		Fresh.Launch();
		Native.SetKeychainInt(SaveKeys.LifetimeTotalGamesPlayed, 50);
		Fresh.Restart();
		// The launch check shows ball 2 and keeps ball 3 for the next.
		Assert.Contains("text unlockText: new ball!", Host.Run("wait 1"));
		string s = "";
		for (int round = 0; round < 2; round++)
		{
			Host.Run("tap useButton");
			Host.Run("wait 1");
			Host.Run("tap startButton");
			s = Miss();
		}
		Assert.True(Native.GetKeychainBool(SaveKeys.BallsComplete + 3, false));
		Assert.DoesNotContain("new ball!", s);
	}

	[Fact]
	public void ColourZoneNamesFollowTheLevelsColourOrderAndWrap()
	{
		Launch(21);
		// Level 22's start names its theme's zone; its order string is "0362514".
		Assert.Contains("text colorZoneText: yellow", Fresh.StartLevel(23));
		Assert.Contains("text colorZoneText: blue", Land());
		string s = "";
		for (int i = 0; i < 6 && !s.Contains("pink"); i++) s = Land();
		// One shooter hit: zone 1 of the order is colour 3.
		Assert.Contains("text colorZoneText: pink", s);
		// Zone 9 (nine hits, out of a short test's reach) wraps to zone 2 of the order, colour 6.
		Host.Menu.SetColorTextZone(9, true);
		Assert.Contains("text colorZoneText: yellow", Host.Screen());
	}

	[Fact]
	public void ProgressWithNoDistanceStaysInRangeAndStartsALevelEmpty()
	{
		Fresh.Menu();
		Host.Run("tap startButton");
		Fresh.Steer(5f, () => Fresh.Score() >= 2);
		Host.Wait(0.2f);
		// In the endless game each landing's n/0 leaves the hidden bar full, not past its end.
		Assert.Equal(1f, Scene.Get<Image>(Host.Menu, "progressMask").fillAmount);
		Miss();
		// Back at the menu 0/0 leaves it empty, as the next distance level shows it.
		Assert.Contains("fill progressMask: 0%", Fresh.StartLevel(1));
	}

	[Fact]
	public void CirclesShowCompleteCurrentAndLockedAndTubesFollowTheCompletions()
	{
		Launch(0, 1, 5);
		string s = Host.Run("tap challengesButton");
		// Complete ones and the one after each can be tapped; the others are locked.
		Assert.Equal("1 2 3 6 7", string.Join(" ", Regex.Matches(s, @"circle (\d+)").Select(m => m.Groups[1].Value)));
		var images = Scene.Get<Image[]>(Host.Challenges, "circleImages");
		var locks = Scene.Get<Image[]>(Host.Challenges, "lockImages");
		var current = Scene.Get<Color>(Host.Challenges, "challengePanelCircleCurrentColor");
		Assert.Equal("xxo--xo-", string.Concat(Enumerable.Range(0, 8).Select(i =>
			images[i].color.Equals(current) ? 'o' : images[i].sprite?.name == "square" ? 'x' : locks[i].gameObject.activeSelf ? '-' : '?')));

		// Three complete give tube colours 0 and 1; all fifty give 0 to 15.
		foreach (int top in new[] { 1, 15 })
		{
			if (top == 15) Launch(Enumerable.Range(0, 50).ToArray());
			var material = Scene.Get<Material>(Host.Challenges, "tubeMaterial");
			var picked = new SortedSet<int>();
			for (int i = 0; i < 300; i++)
			{
				int r = Host.Challenges.ResetTubeColor();
				picked.Add(r);
				Assert.Equal("tube" + r, material.mainTexture.name);
			}
			Assert.Equal(Enumerable.Range(0, top + 1), picked);
		}
	}
}
