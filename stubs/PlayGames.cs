// Stands in for the Google Play Games plugin: GooglePlayGames.PlayGamesPlatform,
// GooglePlayGames.BasicApi.PlayGamesClientConfiguration (+ Builder) and
// GooglePlayGames.BasicApi.Events.IEventsClient, only the members the game calls.
// No server: the local user signs in at once (Authenticate reports true). Like the plugin, nothing is
// sent while signed out (callbacks get false); once signed in, achievements, increments, scores,
// events and shown UIs are recorded in memory on PlayGamesPlatform.Instance, where tests read them:
//   revealedAchievements / unlockedAchievements (sets of ids), achievementSteps (id -> total steps),
//   reportedScores (leaderboard id, score), shownUIs ("achievements", "leaderboard:<id>"),
//   eventCounts (event id -> total of IncrementEvent steps).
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
		readonly EventsClient events;

		public readonly HashSet<string> revealedAchievements = new HashSet<string>();
		public readonly HashSet<string> unlockedAchievements = new HashSet<string>();
		public readonly Dictionary<string, int> achievementSteps = new Dictionary<string, int>();
		public readonly List<(string leaderboardId, long score)> reportedScores = new List<(string leaderboardId, long score)>();
		public readonly List<string> shownUIs = new List<string>();
		public readonly Dictionary<string, uint> eventCounts = new Dictionary<string, uint>();

		/// <summary>The configuration holds nothing the stand-in uses.</summary>
		PlayGamesPlatform(PlayGamesClientConfiguration configuration)
		{
			events = new EventsClient(eventCounts);
		}

		public ILocalUser localUser { get { return user; } }

		/// <summary>The events client exists once the user is signed in (null before, as the plugin has no client yet).</summary>
		public IEventsClient Events { get { return user.authenticated ? events : null; } }

		/// <summary>Progress 0 reveals the achievement; any other progress unlocks it (it is then revealed too).</summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!Report(callback))
				return;
			revealedAchievements.Add(achievementID);
			if (progress > 0.000001)
				unlockedAchievements.Add(achievementID);
			callback?.Invoke(true);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			if (!Report(callback))
				return;
			int total;
			achievementSteps.TryGetValue(achievementID, out total);
			achievementSteps[achievementID] = total + steps;
			revealedAchievements.Add(achievementID);
			callback?.Invoke(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!Report(callback))
				return;
			reportedScores.Add((board, score));
			callback?.Invoke(true);
		}

		public void ShowAchievementsUI()
		{
			if (user.authenticated)
				shownUIs.Add("achievements");
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			if (user.authenticated)
				shownUIs.Add("leaderboard:" + leaderboardId);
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

	/// <summary>Adds each event's steps to PlayGamesPlatform.eventCounts.</summary>
	class EventsClient : IEventsClient
	{
		readonly Dictionary<string, uint> eventCounts;

		internal EventsClient(Dictionary<string, uint> eventCounts)
		{
			this.eventCounts = eventCounts;
		}

		public void IncrementEvent(string eventId, uint stepsToIncrement)
		{
			uint total;
			eventCounts.TryGetValue(eventId, out total);
			eventCounts[eventId] = total + stepsToIncrement;
		}
	}
}
