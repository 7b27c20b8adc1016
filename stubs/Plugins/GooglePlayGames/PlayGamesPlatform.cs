// Stand-in for the Google Play Games plug-in (PlayGamesPlatform, PlayGamesClientConfiguration). There is no
// service: once activated it is the social platform, and its user stays signed out; every report fails.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : LocalSocialPlatform
	{
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
		public static bool DebugLogEnabled { get; set; }
		public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration config) { }
		public static PlayGamesPlatform Activate() { Social.Active = Instance; return Instance; }
		public void SignOut() { }
		public void ShowLeaderboardUI(string leaderboardId) { }
	}
}
