// Stand-in for the Fyber ads plug-in (Fyber, FyberCallback, RewardedVideoRequester, Ad, AdFormat, AdResult, AdStatus,
// RequestError). There is no ad network: the SDK starts, and every video request answers that no ad is available.
using System;

namespace FyberPlugin
{
	public enum AdFormat { REWARDED_VIDEO }
	public enum AdStatus { OK, Error }

	public class Ad
	{
		public AdFormat AdFormat { get; internal set; }
		public void Start() { }
	}

	public class AdResult
	{
		public AdStatus Status { get; internal set; }
		public AdFormat AdFormat { get; internal set; }
		public string Message { get; internal set; }
	}

	public class RequestError
	{
		public string Description { get; internal set; }
	}

	public static class FyberCallback
	{
		public static event Action<Ad> AdAvailable, AdStarted;
		public static event Action<AdFormat> AdNotAvailable;
		public static event Action<AdResult> AdFinished;
		public static event Action<RequestError> RequestFail;
		public static event Action<string> NativeError;

		internal static void NoAd(AdFormat format) { AdNotAvailable?.Invoke(format); }
	}

	public class Fyber
	{
		public static Fyber With(string appId) => new Fyber();
		public void Start() { }
	}

	public class RewardedVideoRequester
	{
		public static RewardedVideoRequester Create() => new RewardedVideoRequester();
		public void Request() { FyberCallback.NoAd(AdFormat.REWARDED_VIDEO); }
	}
}
