// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms (ISocialPlatform, ILocalUser and
// the built-in Local platform), only the members the game calls.
// Social forwards to Social.Active. Until a platform is activated (GooglePlayGames'
// PlayGamesPlatform.Activate sets Social.Active), Active is a plain Local platform, as in Unity:
// its user signs in at once, it records nothing and shows no UI.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform active;

		public static ISocialPlatform Active
		{
			get
			{
				if (active == null)
					active = new Local();
				return active;
			}
			set { active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Active.ReportScore(score, board, callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ShowAchievementsUI();
	}

	/// <summary>
	/// Unity's default platform where no other is active: sign-in succeeds, scores are not kept,
	/// ShowAchievementsUI shows nothing.
	/// </summary>
	public class Local : ISocialPlatform
	{
		readonly LocalUser user = new LocalUser();

		public ILocalUser localUser { get { return user; } }

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null)
				callback(user.authenticated);
		}

		public void ShowAchievementsUI()
		{
		}

		class LocalUser : ILocalUser
		{
			public bool authenticated { get; private set; }

			public void Authenticate(Action<bool> callback)
			{
				authenticated = true;
				if (callback != null)
					callback(true);
			}
		}
	}
}
