using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// The object Unity starts: it loads and saves the state the other controllers read, lays the first
/// level, drives the controllers each frame, and runs the app-wide actions (ads, the review prompt,
/// the remove-ads purchase, the leaderboard).
/// </summary>
public class AppController : MonoBehaviour
{
    // What Native.PollStorekit answers (the same numbers as the native plugin's).
    private const int STORE_BUSY = 0;
    private const int STORE_PURCHASED = 1;
    private const int STORE_RESTORED = 2;
    private const int STORE_FAILED = 3;
    private const int STORE_NOTHING_RESTORED = 4;

    private const string InterstitialPlacement = "video";
    private const string RewardedPlacement = "rewardedVideo";
    // Stored dates are days in this form.
    private const string DateFormat = "yyyy-MM-dd";
    // The review prompt comes once a run, after this many games in all.
    private const int ReviewNagGamesPlayed = 5;

    [Header("Scene settings")]
    public bool gdprOptIn;
    public bool interstitialDuringChallenge;
    [SerializeField] private float interstitialInterval;
    [SerializeField] private string removeAdsProductId;

    [Header("Controllers")]
    [SerializeField] private GameController gameController;
    [SerializeField] private MenuController menuController;
    [SerializeField] private ChallengesController challengesController;

    [NonSerialized] public bool isPremium;
    [NonSerialized] public bool isIphoneX;
    [NonSerialized] public bool firstRound;
    [NonSerialized] public bool soundEnabled;
    [NonSerialized] public bool vibrationEnabled;
    [NonSerialized] public bool controlsInverted;
    [NonSerialized] public int coinCount;
    [NonSerialized] public int bestScore;
    [NonSerialized] public int challengesComplete;
    [NonSerialized] public bool[] challengeCompletions = new bool[50];
    [NonSerialized] public bool[] ballCompletions = new bool[18];
    [NonSerialized] public int daysInARow;
    [NonSerialized] public int lifetimeTotalGamesPlayed;
    [NonSerialized] public int lifetimeTotalRevivesUsed;
    [NonSerialized] public int gamesPlayedThisSession;

    private float gameplayStartTime;
    // Seconds of play counted toward the next interstitial.
    private float adTimer;
    private bool reviewNagShown;
    // True while a purchase or restore waits for the store.
    private bool storeWorking;

    void Start()
    {
        Load();
        firstRound = true;
        // The taller screens (about 19.5:9) need the layout moved clear of their insets.
        isIphoneX = (float)Screen.height / Screen.width > 2f;

        menuController._Start();
        gameController._Restart(false, "0123456", false, false, false);

        Native.StartStorekit();
        Native.GetProducts(new string[] { removeAdsProductId });
    }

    void Update()
    {
        gameController._Update();
        menuController._Update();

        if (storeWorking)
            PollStore();
    }

    // saved state

    private void Load()
    {
        // A first launch starts with sound and vibration on.
        if (Native.GetFirstLaunch())
        {
            Native.SetKeychainBool(SaveKeys.SoundEnabled, true);
            Native.SetKeychainBool(SaveKeys.VibrationEnabled, true);
        }

        isPremium = Native.GetKeychainBool(SaveKeys.IsPremium, false);
        soundEnabled = Native.GetKeychainBool(SaveKeys.SoundEnabled, false);
        vibrationEnabled = Native.GetKeychainBool(SaveKeys.VibrationEnabled, false);
        controlsInverted = Native.GetKeychainBool(SaveKeys.ControlsInverted, false);
        coinCount = Native.GetKeychainInt(SaveKeys.CoinCount, 0);
        bestScore = Native.GetKeychainInt(SaveKeys.BestScore, 0);
        daysInARow = Native.GetKeychainInt(SaveKeys.DaysInARow, 0);
        lifetimeTotalGamesPlayed = Native.GetKeychainInt(SaveKeys.LifetimeTotalGamesPlayed, 0);
        lifetimeTotalRevivesUsed = Native.GetKeychainInt(SaveKeys.LifetimeTotalRevivesUsed, 0);

        for (int i = 0; i < challengeCompletions.Length; i++)
            challengeCompletions[i] = Native.GetKeychainBool(SaveKeys.ChallengesComplete + i, false);
        CountChallengesComplete();

        for (int i = 0; i < ballCompletions.Length; i++)
            ballCompletions[i] = Native.GetKeychainBool(SaveKeys.BallsComplete + i, false);
        ballCompletions[0] = true;
    }

    private void CountChallengesComplete()
    {
        challengesComplete = 0;
        for (int i = 0; i < challengeCompletions.Length; i++)
        {
            if (challengeCompletions[i])
                challengesComplete++;
        }
    }

    public void SaveSoundEnabled()
    {
        Native.SetKeychainBool(SaveKeys.SoundEnabled, soundEnabled);
    }

    public void SaveVibrationEnabled()
    {
        Native.SetKeychainBool(SaveKeys.VibrationEnabled, vibrationEnabled);
    }

    public void SaveControlsInverted()
    {
        Native.SetKeychainBool(SaveKeys.ControlsInverted, controlsInverted);
    }

    public void SaveCoinCount()
    {
        Native.SetKeychainInt(SaveKeys.CoinCount, coinCount);
    }

    public void SaveBestScore()
    {
        Native.SetKeychainInt(SaveKeys.BestScore, bestScore);
    }

    public void SaveLifetimeTotalGamesPlayed()
    {
        Native.SetKeychainInt(SaveKeys.LifetimeTotalGamesPlayed, lifetimeTotalGamesPlayed);
    }

    public void SaveChallengeCompletions(int index)
    {
        Native.SetKeychainBool(SaveKeys.ChallengesComplete + index, challengeCompletions[index]);
        CountChallengesComplete();
    }

    public void SaveBallCompletions(int index)
    {
        Native.SetKeychainBool(SaveKeys.BallsComplete + index, ballCompletions[index]);
    }

    // days

    /// <summary>
    /// The one date source: today, on the device's clock.
    /// </summary>
    private static DateTime Today()
    {
        return DateTime.Now.Date;
    }

    /// <summary>
    /// Today as the stored dates keep it.
    /// </summary>
    private static string TodayString()
    {
        return Today().ToString(DateFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Counts the days in a row from the day of the last session: the same day leaves the count,
    /// the next day adds one, any other day starts again at 1. The maximum is kept beside it.
    /// </summary>
    public void UpdateDayTimer()
    {
        string today = TodayString();
        string last = Native.GetKeychainString(SaveKeys.LastSessionDate);
        if (last == today)
            return;

        DateTime lastDate;
        bool nextDay = DateTime.TryParseExact(last, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastDate)
            && lastDate.AddDays(1) == Today();
        daysInARow = nextDay ? daysInARow + 1 : 1;

        Native.SetKeychainString(SaveKeys.LastSessionDate, today);
        Native.SetKeychainInt(SaveKeys.DaysInARow, daysInARow);
        if (daysInARow > Native.GetKeychainInt(SaveKeys.MaximumDaysInARow, 0))
            Native.SetKeychainInt(SaveKeys.MaximumDaysInARow, daysInARow);
    }

    /// <summary>
    /// Keeps the day of the last daily refresh; a new day is the refresh.
    /// </summary>
    public void UpdateFirebaseTimer()
    {
        Native.SetKeychainString(SaveKeys.LastFirebaseRefreshDate, TodayString());
    }

    // ads

    public void SetGameplayStartTime()
    {
        gameplayStartTime = Time.time;
    }

    public void UpdateAdTimer()
    {
        adTimer += Time.time - gameplayStartTime;
        // Play after a revive counts from here.
        gameplayStartTime = Time.time;
    }

    public bool GetRewardedAdReady()
    {
        return Advertisement.IsReady(RewardedPlacement);
    }

    public bool TryShowTimedAdAfterChallengeWin()
    {
        return interstitialDuringChallenge && TryShowTimedAd();
    }

    /// <summary>
    /// Shows an interstitial once interstitialInterval seconds of play have been counted, unless
    /// the player is premium. Returns whether it did.
    /// </summary>
    private bool TryShowTimedAd()
    {
        if (isPremium || adTimer < interstitialInterval || !Advertisement.IsReady(InterstitialPlacement))
            return false;

        adTimer = 0f;
        Advertisement.Show(InterstitialPlacement, new ShowOptions { resultCallback = result => Debug.Log("interstitial " + result) });
        return true;
    }

    public void TryShowReviewNag()
    {
        if (reviewNagShown || lifetimeTotalGamesPlayed < ReviewNagGamesPlayed)
            return;

        reviewNagShown = true;
        Native.ShowRate();
    }

    // rounds

    /// <summary>
    /// Called when the revive offer ends. After endless play it goes back to the menu with a fresh
    /// level; after a failed challenge the level panel stays up for another try.
    /// </summary>
    public void OnEndRound()
    {
        if (challengesController.GetChallengeActive())
        {
            menuController.BackToLevel();
            challengesController.RestartChallenge();
            gameController._Restart(false, "0123456", false, false, true);
        }
        else
        {
            TryShowTimedAd();
            menuController.BackToStart(false);
            gameController._Restart(false, "0123456", false, false, false);
        }
    }

    /// <summary>
    /// The revive button: a watched rewarded ad revives the ball; otherwise the round ends.
    /// </summary>
    public void OnReviveButton()
    {
        menuController.StopRevive();
        Advertisement.Show(RewardedPlacement, new ShowOptions { resultCallback = OnRewardedAdResult });
    }

    private void OnRewardedAdResult(ShowResult result)
    {
        if (result != ShowResult.Finished)
        {
            menuController.ImmediateEndRound();
            return;
        }

        menuController.HideRevive();
        StartCoroutine(gameController.Revive());
        lifetimeTotalRevivesUsed++;
        Native.SetKeychainInt(SaveKeys.LifetimeTotalRevivesUsed, lifetimeTotalRevivesUsed);
    }

    // store

    public void PurchaseNoAds()
    {
        if (storeWorking)
            return;

        Native.PurchaseProduct(removeAdsProductId);
        StartStoreWait();
    }

    public void RestorePurchases()
    {
        if (storeWorking)
            return;

        Native.Restore();
        StartStoreWait();
    }

    private void StartStoreWait()
    {
        storeWorking = true;
        menuController.ShowLoadingIcon();
    }

    private void PollStore()
    {
        int status = Native.PollStorekit();
        if (status == STORE_BUSY)
            return;

        storeWorking = false;
        menuController.HideLoadingIcon();

        if (status == STORE_PURCHASED || status == STORE_RESTORED)
        {
            isPremium = true;
            Native.SetKeychainBool(SaveKeys.IsPremium, true);
            menuController.RemoveRemoveAdsButton();
        }
        else if (status == STORE_NOTHING_RESTORED)
        {
            Native.ShowSimpleAlert("No purchases to restore.");
        }
        else
        {
            Native.ShowSimpleAlert("The purchase failed.");
        }
    }

    // links

    public void ShowLeaderboard()
    {
        Social.ShowLeaderboardUI();
    }

    public void OpenSyraroInstagram()
    {
        Native.OpenSyraroInstagram();
    }
}
