// Stands in for the Google Play Games plugin: GooglePlayGames.PlayGamesPlatform,
// GooglePlayGames.BasicApi.PlayGamesClientConfiguration (+ Builder) and
// GooglePlayGames.BasicApi.Events.IEventsClient, only the members the game calls.
// No server: the local user signs in at once (Authenticate reports true). Like the plugin, nothing is
// sent while signed out (callbacks get false); once signed in, what a device shows or sends (an
// achievement unlocked or incremented, a score posted, the achievements and leaderboard screens) is
// printed as one line and kept on PlayGamesPlatform.Instance: unlockedAchievements (ids),
// achievementSteps (id -> total steps), reportedScores (leaderboard id, score), shownUIs
// ("achievements", "leaderboard:<id>"). Reveals and events show nothing and are not kept.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform instance;

		public static bool DebugLogEnabled { get; set; }

		/// <summary>Created with the default configuration on first use, as the plugin does.</summary>
		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
					InitializeInstance(new PlayGamesClientConfiguration.Builder().Build());
				return instance;
			}
		}

		/// <summary>Only the first call makes the instance; later ones are ignored, as in the plugin.</summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (instance == null)
				instance = new PlayGamesPlatform(configuration);
		}

		/// <summary>Makes Play Games what Social.Active returns.</summary>
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
		readonly EventsClient events = new EventsClient();

		public readonly HashSet<string> unlockedAchievements = new HashSet<string>();
		public readonly Dictionary<string, int> achievementSteps = new Dictionary<string, int>();
		public readonly List<(string leaderboardId, long score)> reportedScores = new List<(string leaderboardId, long score)>();
		public readonly List<string> shownUIs = new List<string>();

		/// <summary>The configuration holds nothing the stand-in uses.</summary>
		PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
		}

		public ILocalUser localUser { get { return user; } }

		/// <summary>The events client exists once the user is signed in (null before, as the plugin has no client yet).</summary>
		public IEventsClient Events { get { return user.authenticated ? events : null; } }

		/// <summary>Progress 0 reveals the achievement; any other progress unlocks it (printed the first time).</summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!Report(callback))
				return;
			if (progress > 0.000001 && unlockedAchievements.Add(achievementID))
				Debug.Log("PlayGames: achievement " + achievementID + " unlocked");
			callback?.Invoke(true);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			if (!Report(callback))
				return;
			int total;
			achievementSteps.TryGetValue(achievementID, out total);
			achievementSteps[achievementID] = total + steps;
			Debug.Log("PlayGames: achievement " + achievementID + " +" + steps + " (" + (total + steps) + " steps)");
			callback?.Invoke(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!Report(callback))
				return;
			reportedScores.Add((board, score));
			Debug.Log("PlayGames: score " + score + " posted to leaderboard " + board);
			callback?.Invoke(true);
		}

		public void ShowAchievementsUI()
		{
			if (!user.authenticated)
				return;
			shownUIs.Add("achievements");
			Debug.Log("PlayGames: achievements screen shown");
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			if (!user.authenticated)
				return;
			shownUIs.Add("leaderboard:" + leaderboardId);
			Debug.Log("PlayGames: leaderboard " + leaderboardId + " screen shown");
		}

		bool Report(Action<bool> callback)
		{
			if (user.authenticated)
				return true;
			if (DebugLogEnabled)
				Debug.Log("PlayGamesPlatform: not signed in, nothing sent");
			callback?.Invoke(false);
			return false;
		}
	}

	class PlayGamesLocalUser : ILocalUser
	{
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			callback?.Invoke(true);
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames.BasicApi.Events
{
	public interface IEventsClient
	{
		void IncrementEvent(string eventId, uint stepsToIncrement);
	}

	/// <summary>Events go to the server's statistics: a device shows nothing, nothing is kept.</summary>
	class EventsClient : IEventsClient
	{
		public void IncrementEvent(string eventId, uint stepsToIncrement)
		{
		}
	}
}
