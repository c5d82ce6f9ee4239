// Stand-in for the GameAnalytics SDK: each progression event is printed, e.g. "GameAnalytics: Complete game 42".
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

	public static class GameAnalytics
	{
		/// <summary>
		/// Nothing is sent here, unlike the SDK, which queues each event for upload.
		/// </summary>
		public static void NewProgressionEvent(GAProgressionStatus status, string progression01)
		{
			StandIn.Print("GameAnalytics: " + status + " " + progression01);
		}

		public static void NewProgressionEvent(GAProgressionStatus status, string progression01, int score)
		{
			StandIn.Print("GameAnalytics: " + status + " " + progression01 + " " + score);
		}

		public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03)
		{
			StandIn.Print("GameAnalytics: " + status + " " + progression01 + " " + progression02 + " " + progression03);
		}
	}
}
