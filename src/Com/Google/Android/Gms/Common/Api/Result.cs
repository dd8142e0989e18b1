/*
 * Callback contract: a result exposes its status, and a callback receives one result of a given
 * result type.
 */
namespace Com.Google.Android.Gms.Common.Api
{
	public interface Result
	{
		Status getStatus();
	}
	
	public interface ResultCallback<R>
		where R : global::Com.Google.Android.Gms.Common.Api.Result
	{
		void onResult(R arg0);
	}
}
