/*
 * Central table of short string keys for settings, progress and lifetime stats. The string values,
 * not the field names, are what get stored, so changing a value leaves earlier saved data under
 * the old key.
 */
using UnityEngine;

public static class SaveKeys
{
    /// <summary>
    /// Fields are mutable statics rather than constants, so any code can reassign a key at runtime.
    /// </summary>
    public static string IsPremium = "premu";
    public static string FirstLaunch = "first";
    public static string VibrationEnabled = "vibra";
    public static string SoundEnabled = "sound";
    public static string ControlsInverted = "conti";
    public static string CoinCount = "coinc";
    public static string BestScore = "bests";
    public static string ChallengesComplete = "chalc";
    public static string BallsComplete = "ballc";
    public static string CurrentBallIndex = "cubai";
    public static string LastSessionDate = "dateL";
    public static string DaysInARow = "daysL";
    public static string MaximumDaysInARow = "mdayL";
    public static string LifetimeTotalGamesPlayed = "gampL";
    public static string LifetimeTotalRevivesUsed = "reviL";
    public static string LastFirebaseRefreshDate = "lfrd_";
}
