// Stands in for the Google Play Games plugin's Java wrapper types that the game's
// src/Com/Google/Android/Gms/** interfaces name (Com.Google.Android.Gms.Common.Api.Status,
// PendingResult<R>, GoogleApiClient; Com.Google.Android.Gms.Games.Stats.Stats_LoadPlayerStatsResultObject).
// Declarations only, for compiling: nothing creates or calls them.
namespace Com.Google.Android.Gms.Common.Api
{
	public class Status
	{
	}

	public class PendingResult<R>
	{
	}

	public class GoogleApiClient
	{
	}
}

namespace Com.Google.Android.Gms.Games.Stats
{
	public class Stats_LoadPlayerStatsResultObject
	{
	}
}
