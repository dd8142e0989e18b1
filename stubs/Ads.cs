// Stands in for Unity Ads (UnityEngine.Advertisements: Advertisement, ShowOptions, ShowResult), only
// what the game calls. No ad is played: every placement is ready once Initialize was called, and Show
// reports its result at once through ShowOptions.resultCallback. The result is
// Advertisement.resultForTest (Finished unless a test sets another); Show before Initialize reports
// Failed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		/// <summary>Test-only: the result the next Show reports.</summary>
		public static ShowResult resultForTest = ShowResult.Finished;


		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId, bool testMode)
		{
			isInitialized = true;
		}

		public static bool IsReady(string placementId)
		{
			return isInitialized;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			ShowResult result = ShowResult.Failed;
			if (isInitialized) result = resultForTest;
			if (showOptions != null && showOptions.resultCallback != null)
				showOptions.resultCallback(result);
		}
	}
}
