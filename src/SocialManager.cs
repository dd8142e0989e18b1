/*
 * Static wrapper around Google Play Games through Unity's Social API: InitSocial configures,
 * activates and logs in the platform, and the other methods report achievements, events and scores
 * or open the platform's UIs. The achievement, event and leaderboard ID strings are static fields,
 * reassigned in InitSocial. The achievement and leaderboard-UI calls cast Social.Active to
 * PlayGamesPlatform, so they need InitSocial to have run first.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;

internal class SocialManager {

	#region Social Statics

	/// <summary>
	/// Set only after a successful login, so InitSocial repeats the whole setup on each call until
	/// authentication has succeeded.
	/// </summary>
	static bool socialInitialized = false;

	public static string achievement_unlock_2_characters = "YOUR_ACHIEVEMENT_UNLOCK_2_CHARACTERS_ID";
	public static string achievement_reach_250m = "YOUR_ACHIEVEMENT_REACH_250M_ID";
	public static string achievement_reach_1000m = "YOUR_ACHIEVEMENT_REACH_1000M_ID";
	public static string event_balloons_popped = "YOUR_EVENT_BALLOONS_POPPED_ID";
	public static string achievement_collect_1000_candy = "YOUR_ACHIEVEMENT_COLLECT_1000_CANDY_ID";
	public static string event_candy_collected = "YOUR_EVENT_CANDY_COLLECTED_ID";
	public static string achievement_collect_10000_candy = "YOUR_ACHIEVEMENT_COLLECT_10000_CANDY_ID";
	public static string achievement_reach_500m = "YOUR_ACHIEVEMENT_REACH_500M_ID";
	public static string leaderboard_distance = "YOUR_LEADERBOARD_DISTANCE_ID";
	public static string achievement_pop_10_balloons = "YOUR_ACHIEVEMENT_POP_10_BALLOONS_ID";
	public static string achievement_bounce_100_kids = "YOUR_ACHIEVEMENT_BOUNCE_100_KIDS_ID";

	public static void InitSocial(){
		if (!socialInitialized){
			try {
				SocialManager.achievement_unlock_2_characters = "YOUR_ACHIEVEMENT_UNLOCK_2_CHARACTERS_ID";
				SocialManager.achievement_reach_250m = "YOUR_ACHIEVEMENT_REACH_250M_ID";
				SocialManager.achievement_reach_1000m = "YOUR_ACHIEVEMENT_REACH_1000M_ID";
				SocialManager.event_balloons_popped = "YOUR_EVENT_BALLOONS_POPPED_ID";
				SocialManager.achievement_collect_1000_candy = "YOUR_ACHIEVEMENT_COLLECT_1000_CANDY_ID";
				SocialManager.event_candy_collected = "YOUR_EVENT_CANDY_COLLECTED_ID";
				SocialManager.achievement_collect_10000_candy = "YOUR_ACHIEVEMENT_COLLECT_10000_CANDY_ID";
				SocialManager.achievement_reach_500m = "YOUR_ACHIEVEMENT_REACH_500M_ID";
				SocialManager.leaderboard_distance = "YOUR_LEADERBOARD_DISTANCE_ID";
				SocialManager.achievement_pop_10_balloons = "YOUR_ACHIEVEMENT_POP_10_BALLOONS_ID";
				SocialManager.achievement_bounce_100_kids = "YOUR_ACHIEVEMENT_BOUNCE_100_KIDS_ID";

				// Default client configuration; InitializeInstance must precede Activate, which
				// makes Play Games the platform behind Social.Active.
				PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
				PlayGamesPlatform.InitializeInstance(config);
				// recommended for debugging:
				PlayGamesPlatform.DebugLogEnabled = true;
				// Activate the Google Play Games platform
				PlayGamesPlatform.Activate();
				// Login is asynchronous; its callback, not this line, sets socialInitialized.
				Login();
			} catch (System.Exception e){ Logger.Log(e.ToString()); }
		}
	}

	public enum EventType { CoinsCollected };

	/// <summary>
	/// Increments the candy-collected event by value when the platform instance and its Events
	/// client exist, and returns without effect otherwise.
	/// </summary>
	public static void RecordEvent(EventType type, uint value){
		if ((PlayGamesPlatform.Instance != null) && (PlayGamesPlatform.Instance.Events != null)) {
			switch(type){
			case EventType.CoinsCollected:
				PlayGamesPlatform.Instance.Events.IncrementEvent("YOUR_EVENT_CANDY_COLLECTED_ID", value);
				break;
			}
		}else{
			return;
		}
	}

	/// <summary>
	/// Adds steps to an incremental achievement; the result is only logged.
	/// </summary>
	public static void IncrementAchievement(string achievementID, int steps){
		((PlayGamesPlatform)Social.Active).IncrementAchievement(achievementID, steps, (bool success) => {
			Logger.Log("UpdateAchievement <"+achievementID+">: "+success);
		});
	}

	/// <summary>
	/// Reports 0 percent progress, which reveals a hidden achievement without unlocking it; the
	/// result is only logged.
	/// </summary>
	public static void RevealAchievement(string achievementID){
		((PlayGamesPlatform)Social.Active).ReportProgress(achievementID, 0, (bool success) => {
			Logger.Log("UnlockAchievement <"+achievementID+">: "+success);
		});
	}

	/// <summary>
	/// Reports 100 percent progress, which unlocks the achievement.
	/// </summary>
	public static void UnlockAchievement(string achievementID){
		((PlayGamesPlatform)Social.Active).ReportProgress(achievementID, 100, (bool success) => {
			Logger.Log("UnlockAchievement <"+achievementID+">: "+success);
		});
	}

	public static bool IsAuthenticated(){
		return Social.localUser.authenticated;
	}


	/// <summary>
	/// Starts authentication only when not already signed in; success or failure is logged from the
	/// callback.
	/// </summary>
	public static void Login(){
		if (!Social.localUser.authenticated){
			Social.localUser.Authenticate((bool success) => {
				if (success){
					socialInitialized = true;
					Logger.Log("Social Authentication Success");
				}else{
					Logger.Log("Social Authentication Fail");
				}
			});
		}
	}

	public static void ShowAchievements(){
		Social.ShowAchievementsUI();
	}

	/// <summary>
	/// Reports score to the distance leaderboard, ignoring the callback result; exceptions thrown
	/// by the call are logged instead of propagating.
	/// </summary>
	public static void SaveHighScore(int score){
		Logger.Log("SaveHighScore: "+Social.localUser.authenticated);
		try {
			Social.ReportScore(score, leaderboard_distance, (bool success) => {
			});
		}catch(System.Exception e){
			Logger.Log(e.ToString());
		}
	}

	/// <summary>
	/// Opens the distance leaderboard UI; a failed cast or platform exception is logged.
	/// </summary>
	public static void ShowLeaderboard(){
		try {
			Logger.Log("ShowLeaderboard: "+Social.localUser.authenticated);
			((PlayGamesPlatform)Social.Active).ShowLeaderboardUI(leaderboard_distance);
		}catch(System.Exception e){
			Logger.Log(e.ToString());
		}
	}

	#endregion
}
