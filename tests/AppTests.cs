using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 1, 5, 6, 11-15: AppController's launch, rounds, revive, ads, purchases, leaderboard, analytics
// and streak, played through the host's scene.
public class AppTests
{
	/// <summary>
	/// Alerts are checked as a difference from a count read first, so alerts from earlier steps
	/// don't matter.
	/// </summary>
	[DllImport("__Internal")]
	static extern int _StandInAlertCount();

	/// <summary>
	/// Status 1 answers the next purchase as paid; without it the store answers unpaid, which Job11
	/// relies on.
	/// </summary>
	[DllImport("__Internal")]
	static extern void _StandInSetStoreAnswer(int status);

	// A player's steering by the screen's hint until done says so, which it must within 30 s.
	static string Steer(Func<bool> done)
	{
		Fresh.Steer(30f, done);
		var s = Host.Screen();
		// The screen is the failure message, so a timeout shows where play stood.
		Assert.True(done(), s);
		return s;
	}

	// Waits (without steering) until the screen shows text; taps "use" on a ball unlocked meanwhile.
	static string WaitFor(string text, float seconds = 20f)
	{
		var s = Host.Screen();
		// Each pass counts 0.25 s, a tap included, so the loop stays bounded even while unlocks
		// keep the use button up.
		for (float t = 0; t < seconds && !s.Contains(text); t += 0.25f)
			s = Host.Run(s.Contains("useButton") ? "tap useButton" : "wait 0.25");
		Assert.Contains(text, s);
		return s;
	}

	// An endless round left to die unsteered, back to the menu's start button.
	static string Round()
	{
		WaitFor("startButton", 1f);
		Assert.DoesNotContain("startButton", Host.Run("tap startButton"));
		Host.Wait(1f);
		return WaitFor("startButton");
	}

	/// <summary>
	/// Matches the stored LastSessionDate form, as Job15 asserts; the invariant culture keeps the
	/// format fixed whatever the machine's culture.
	/// </summary>
	static string Day(int daysAgo) => DateTime.Now.Date.AddDays(-daysAgo).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

	[Fact]
	public void Job1_LaunchShowsTheSavedStateAndLaysTheLevel()
	{
		Fresh.Launch();
		// A first launch: sound and vibration on, best 0.
		var s = Host.Run("tap settingsButton");
		Assert.Contains("best: 0", s);
		Assert.Contains("soundButton [sound-on]", s);
		Assert.Contains("vibrateButton [vibrate-on]", s);

		Native.SetKeychainInt(SaveKeys.BestScore, 37);
		Native.SetKeychainBool(SaveKeys.SoundEnabled, false);
		Native.SetKeychainBool(SaveKeys.ControlsInverted, true);
		// One key per level, the index appended; levels 0-2 saved as won.
		for (int i = 0; i < 3; i++) Native.SetKeychainBool(SaveKeys.ChallengesComplete + i, true);
		Fresh.Restart();

		s = Host.Screen();
		Assert.Contains("text bestText: best: 37", s);
		Assert.DoesNotContain("startButton", s);
		Assert.Contains("| 0° z0.0 |", s);
		Assert.Equal(8, Scene.Get<List<GameObject>>(Host.Game, "spawnedTubes").Count(t => t.activeSelf));
		Assert.Equal(50, Scene.Get<GridLayoutGroup>(Host.Challenges, "challengePanelGridLayoutGroup").transform.childCount);
		// The start button must still be hidden at 0.3 s and shown by 0.6 s.
		s = Host.Run("wait 0.3");
		Assert.DoesNotContain("startButton", s);
		Assert.Contains("challengesButton (3/50)", s);
		s = Host.Run("wait 0.3");
		Assert.Contains("startButton", s);

		s = Host.Run("tap settingsButton");
		Assert.Contains("soundButton [sound-off]", s);
		Assert.Contains("vibrateButton [vibrate-on]", s);
		Assert.Contains("Invert Controls: ON", Host.Run("tap infoButton"));
		Host.Run("tap infoCloseButton");
		Host.Run("tap settingsButton");
		s = Host.Run("tap challengesButton");
		// Three won levels open circles 1-4, the next one included; circle 5 stays locked.
		Assert.Contains("circle 1, circle 2, circle 3, circle 4,", s);
		Assert.DoesNotContain("circle 5", s);
	}

	[Fact]
	public void Job5_DeathAt20OffersARevive_ItsExpiryGoesBackToTheMenu()
	{
		Fresh.Menu();
		Host.Run("tap startButton");
		Steer(() => Fresh.Score() >= 20);
		// The player stops steering; the ball misses and dies, the camera shakes.
		var camera = Scene.Get<CameraRig>(Host.Game, "cameraRig").transform;
		float shake = 0f;
		// At most 600 frames, 10 s at 60 frames a second.
		for (int i = 0; i < 600 && !Host.Screen().Contains("reviveButton"); i++)
		{
			StandIn.Frame();
			shake = Mathf.Max(shake, Mathf.Abs(camera.localPosition.x));
		}
		Assert.True(shake > 0.01f);
		Assert.True(Fresh.Printed("Handheld.Vibrate"));
		int score = int.Parse(Fresh.Text(Host.Screen(), "scoreText"));
		Assert.True(score >= 20);

		var countdown = new List<string>();
		string s;
		// At most 40 waits of 0.25 s (10 s); each digit is kept once, so a 5 s countdown reads
		// 54321.
		for (int i = 0; i < 40 && (s = Host.Run("wait 0.25")).Contains("reviveButton"); i++)
		{
			var n = Regex.Match(s, @"reviveButton \((\d)\)").Groups[1].Value;
			if (countdown.LastOrDefault() != n) countdown.Add(n);
		}
		Assert.Equal("54321", string.Concat(countdown));
		s = WaitFor("startButton", 3f);
		Assert.Contains("best: " + score, s);
		Assert.Contains("challengesButton", s);
		// The view is back at its starting pose: pole and platform at 0°.
		Assert.Contains("view: pole 0°, ball -0.0 up | 0° z0.0 |", s);

		Fresh.Restart();
		Assert.Contains("best: " + score, Host.Screen());
		// The death at 20 or more counts as one game, saved across the restart.
		Assert.Equal(1, Native.GetKeychainInt(SaveKeys.LifetimeTotalGamesPlayed, 0));
		Assert.Equal(Host.App.coinCount, Native.GetKeychainInt(SaveKeys.CoinCount, -1));
	}

	[Fact]
	public void DeathBelow20GoesStraightBack_WithoutVibrationWhenOff()
	{
		Fresh.Launch();
		Host.Run("tap settingsButton");
		Assert.Contains("vibrate-off", Host.Run("tap vibrateButton"));
		Host.Run("tap settingsButton");
		Host.Run("wait 1");
		Host.Run("tap startButton");
		var s = Host.Screen();
		// Up to 150 waits of 0.1 s (15 s), until the menu's challenges button shows.
		for (int i = 0; i < 150 && !(s = Host.Run("wait 0.1")).Contains("challengesButton"); i++)
			Assert.DoesNotContain("reviveButton", s);
		int score = int.Parse(Fresh.Text(s, "scoreText"));
		// Below 20 no revive is offered and no ad is shown.
		Assert.InRange(score, 0, 19);
		Assert.Contains("best: " + score, s);
		Assert.False(Fresh.Printed("Handheld.Vibrate"));
		Assert.False(Fresh.Printed("Advertisement.Show"));
	}

	[Fact]
	public void Job6_ReviveThroughTheRewardedAdPlaysOnOnce()
	{
		Fresh.Menu();
		Host.Run("tap startButton");
		Steer(() => Fresh.Score() >= 20);
		var s = WaitFor("reviveButton (5)", 5f);
		int score = int.Parse(Fresh.Text(s, "scoreText"));
		var platforms = Host.Game.GetSpawnedPlatforms().ToList();
		var laid = platforms.Select(Fresh.Ring).ToList();
		s = Host.Run("tap reviveButton");
		Assert.True(Fresh.Printed("Advertisement.Show rewardedVideo"));
		Assert.DoesNotContain("reviveButton", s);
		Assert.DoesNotContain("continueButton", s);
		// The platforms are relaid straight ahead of the ball, each swinging from where it lay (its
		// first step a small one); the ball bounces again and scores.
		var firstSteps = new float[platforms.Count];
		// 48 frames (0.8 s); each platform's first non-zero change in ring angle is kept, wrapped
		// so a crossing at ±180° stays small.
		for (int f = 0; f < 48; f++, StandIn.Frame())
			for (int i = 0; i < platforms.Count; i++)
				if (firstSteps[i] == 0f) firstSteps[i] = Math.Abs(Host.Wrap(Fresh.Ring(platforms[i]) - laid[i]));
		// Every first step is under 2°, so no platform jumps to its new place; one that never
		// moved stays 0 and passes.
		Assert.All(firstSteps, step => Assert.InRange(step, 0f, 2f));
		s = Host.Screen();
		Assert.Matches(@"view: pole 0°, ball [\d.]+ up \| [+-]?\d° z", s);
		s = Steer(() => Fresh.Score() > score);
		Assert.Equal(1, Host.App.lifetimeTotalRevivesUsed);

		// A second death in the same round offers no revive.
		for (int i = 0; i < 80 && !s.Contains("challengesButton"); i++)
			Assert.DoesNotContain("reviveButton", s = Host.Run("wait 0.25"));
		Assert.Contains("challengesButton", s);
		Assert.Equal(1, Fresh.Count("Advertisement.Show rewardedVideo"));
		Fresh.Restart();
		Assert.Equal(1, Native.GetKeychainInt(SaveKeys.LifetimeTotalRevivesUsed, 0));
		Assert.Equal(1, Host.App.lifetimeTotalRevivesUsed);
	}

	[Fact]
	public void Job11_RemoveAdsAndRestoreAnsweredUnpaidAlertAndStayFree()
	{
		Fresh.Menu();
		int alerts = _StandInAlertCount();
		var icon = Scene.Get<LoadingIcon>(Host.Menu, "loadingIcon").gameObject;
		Host.Run("tap removeAdsButton");
		// The loading icon is up while the store answer is awaited and gone half a second later.
		Assert.True(icon.activeSelf);
		var s = Host.Run("wait 0.5");
		Assert.False(icon.activeSelf);
		Assert.Equal(alerts + 1, _StandInAlertCount());
		Assert.False(Host.App.isPremium);
		Assert.Contains("removeAdsButton", s);

		Host.Run("tap settingsButton");
		Host.Run("tap restoreButton");
		Host.Run("wait 0.5");
		Assert.Equal(alerts + 2, _StandInAlertCount());
		Assert.False(Host.App.isPremium);

		Fresh.Restart();
		Assert.False(Host.App.isPremium);
		Assert.Contains("removeAdsButton", Host.Run("wait 1"));
	}

	[Fact]
	public void PurchaseThatSucceedsRemovesAdsForGood()
	{
		Fresh.Menu();
		int alerts = _StandInAlertCount();
		_StandInSetStoreAnswer(1);
		Host.Run("tap removeAdsButton");
		var s = Host.Run("wait 0.5");
		Assert.True(Host.App.isPremium);
		Assert.DoesNotContain("removeAdsButton", s);
		Assert.Equal(alerts, _StandInAlertCount());

		Fresh.Restart();
		// With no interval an interstitial would be due at once, so its absence shows the purchase
		// blocks ads.
		Scene.Set(Host.App, "interstitialInterval", 0f);
		Assert.DoesNotContain("removeAdsButton", Round());
		Assert.False(Fresh.Printed("Advertisement.Show"));
	}

	[Fact]
	public void Job12_TimedInterstitialAfterEnoughPlay_ThenTheReviewPrompt()
	{
		// A game played on an earlier day.
		Fresh.Launch();
		Native.SetKeychainInt(SaveKeys.LifetimeTotalGamesPlayed, 1);
		Fresh.Restart();
		// Unsteered rounds here last about 2 s of play each; an interstitial is due after 3 s.
		Scene.Set(Host.App, "interstitialInterval", 3f);
		Round();
		Assert.Equal(0, Fresh.Count("Advertisement.Show video"));
		Round();
		// Two rounds give about 4 s of play, past the 3 s interval.
		Assert.Equal(1, Fresh.Count("Advertisement.Show video"));
		// The count starts again after an interstitial.
		Round();
		Assert.Equal(1, Fresh.Count("Advertisement.Show video"));

		// The fifth game, a won challenge with no interstitial allowed there: the review prompt.
		Host.App.interstitialDuringChallenge = false;
		Assert.False(Fresh.Printed("Device.RequestStoreReview"));
		Fresh.StartLevel(1);
		Steer(() => Fresh.Printed("GameAnalytics: Complete chal 0"));
		WaitFor("challengesButton (1/50)", 3f);
		// One earlier game, three rounds and the challenge make five.
		Assert.Equal(5, Host.App.lifetimeTotalGamesPlayed);
		Assert.Equal(1, Fresh.Count("Device.RequestStoreReview"));
		Assert.Equal(1, Fresh.Count("Advertisement.Show video"));
	}

	[Fact]
	public void Job13_LeaderboardButtonOpensTheLeaderboard()
	{
		Fresh.Launch();
		Host.Run("tap leaderboardButton");
		Assert.True(Fresh.Printed("Social.ShowLeaderboardUI"));
	}

	[Fact]
	public void Job14_AnalyticsEventsOnlyWhenOptedIn()
	{
		Fresh.Menu();
		int score = int.Parse(Fresh.Text(Round(), "scoreText"));
		Assert.True(Fresh.Printed("GameAnalytics: Start game"));
		Assert.True(Fresh.Printed("GameAnalytics: Complete game " + score));

		Host.App.gdprOptIn = false;
		// Earlier lines are cleared so only the opted-out round is checked.
		StandIn.Printed.Clear();
		Round();
		Assert.False(Fresh.Printed("GameAnalytics"));
	}

	[Fact]
	public void ChallengeFailedPartwayReportsItsPercentage()
	{
		Fresh.Menu();
		// Three of the ten platforms, then the player stops steering: FAIL, reported with the share done.
		Fresh.StartLevel(1);
		// 0.295 rather than 0.3, so a fill of 3/10 that lands just under 0.3 still counts.
		Steer(() => Scene.Get<Image>(Host.Menu, "progressMask").fillAmount >= 0.295f);
		Assert.Contains("progressMask: 30%", Host.Screen());
		WaitFor("text levelFailText: FAIL", 10f);
		var fail = StandIn.Printed.Single(l => l.StartsWith("GameAnalytics: Fail"));
		// The reported share is whole tens from 10 to 90.
		Assert.Matches(@"^GameAnalytics: Fail chal 0 [1-9]0$", fail);
	}

	[Fact]
	public void Job15_StreakGrowsOnTheNextDayAndRestartsAfterAGap()
	{
		Fresh.Launch();
		Assert.Equal(1, Native.GetKeychainInt(SaveKeys.DaysInARow, 0));
		Assert.Equal(Day(0), Native.GetKeychainString(SaveKeys.LastSessionDate));

		// Played yesterday, three days in a row.
		Native.SetKeychainString(SaveKeys.LastSessionDate, Day(1));
		Native.SetKeychainInt(SaveKeys.DaysInARow, 3);
		Fresh.Restart();
		Assert.Equal(4, Host.App.daysInARow);
		// A second launch on the same day keeps the streak at 4 rather than counting the day
		// twice.
		Fresh.Restart();
		Assert.Equal(4, Host.App.daysInARow);
		Assert.Equal(4, Native.GetKeychainInt(SaveKeys.DaysInARow, 0));
		Assert.Equal(4, Native.GetKeychainInt(SaveKeys.MaximumDaysInARow, 0));
		Assert.Equal(Day(0), Native.GetKeychainString(SaveKeys.LastSessionDate));

		// Last played three days ago: a new streak, the maximum kept.
		Native.SetKeychainString(SaveKeys.LastSessionDate, Day(3));
		Fresh.Restart();
		Assert.Equal(1, Host.App.daysInARow);
		Assert.Equal(1, Native.GetKeychainInt(SaveKeys.DaysInARow, 0));
		Assert.Equal(4, Native.GetKeychainInt(SaveKeys.MaximumDaysInARow, 0));
	}

	[Fact]
	public void ALaunchThatShowsAnUnlockStillLocksTheChallengeCircles()
	{
		// Level 1 won, last played yesterday: the two-day streak unlocks a ball at launch.
		Fresh.Launch();
		Native.SetKeychainBool(SaveKeys.ChallengesComplete + 0, true);
		Native.SetKeychainString(SaveKeys.LastSessionDate, Day(1));
		Fresh.Restart();
		// A second for the unlock to show, then its use button dismisses it.
		Host.Run("wait 1");
		Host.Run("tap useButton");
		var s = Host.Run("tap challengesButton");
		Assert.Contains("challengesButton (1/50)", s);
		// One won level opens circle 2 and no further.
		Assert.Contains("circle 2,", s);
		Assert.DoesNotContain("circle 3,", s);
	}
}
