/*
 * Manages Google Play Games sign-in and wraps leaderboard and achievement calls. m_gpState becomes
 * Initializing when authentication starts, then Ready or Unavailable in AuthenticateDone, and
 * leaderboard and achievement calls do nothing unless it is Ready. A PlayerPrefs value remembers
 * whether the last sign-in succeeded (1) or failed or was signed out (0), and automatic sign-ins
 * from Init only go ahead when it is 1 or absent.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class AndroidGPHub : SingletonMono<AndroidGPHub> {

    public enum GPState {
        Unavailable,
        Initializing,
        Ready,
    }
    private GPState m_gpState = GPState.Unavailable;
    private bool m_signInFailed = false;
    /// <summary>
    /// PlayerPrefs key holding 1 after a successful sign-in and 0 after a failure or sign-out.
    /// </summary>
    private readonly string PLAY_AUTOSIGN = "AndroidSocialResponse";
    private readonly string LeaderboardKey = "LEADERBOARD_ID_PLACEHOLDER";

    public void Init() {
        if (IsConnected()) {
            return;
        }

        var config = new PlayGamesClientConfiguration.Builder()
        .Build();
        PlayGamesPlatform.InitializeInstance(config);
        // Extra plugin logging is enabled on every server type other than PROD.
        if (SingletonMonoPersistent<GameHTTPClient>.Instance.ServerType != ServerType.PROD) {
            PlayGamesPlatform.DebugLogEnabled = true;
        }

        GPSignIn(false);
    }

    public bool AllowGPSignIn() {
        // Sign-in is offered only when idle, not while an attempt is in progress.
        return m_gpState == GPState.Unavailable;
    }
    public bool AllowGPSignOut() {
        return IsConnected();
    }

    public void GPSignIn(bool userRequest) {
        if (IsConnected()) {
            return;
        } else {
            bool canLogin = false;
            // An automatic attempt with a stored value goes ahead only if it is 1; a user request,
            // or no stored value yet, always tries.
            if (userRequest == false && PlayerPrefs.HasKey(PLAY_AUTOSIGN)) {
                if (PlayerPrefs.GetInt(PLAY_AUTOSIGN) == 1) {
                    canLogin = true;
                }
            } else {
                canLogin = true;
            }
            if (canLogin == true) {
                m_signInFailed = false;
                m_gpState = GPState.Initializing;
                // With the key deleted, a failed attempt stores 0 in AuthenticateDone, which
                // blocks later automatic attempts.
                PlayerPrefs.DeleteKey(PLAY_AUTOSIGN);
                PlayGamesPlatform.Activate();
                Social.localUser.Authenticate(AuthenticateDone);
            } else {
                // A declined automatic attempt still signs out and stores 0.
                GPSignOut();
            }
        }
    }

    public void GPSignOut() {
        m_gpState = GPState.Unavailable;
        PlayGamesPlatform.Instance.SignOut();
        PlayerPrefs.SetInt(PLAY_AUTOSIGN, 0);
    }

    private void AuthenticateDone(bool ok) {
        if (ok) {
            m_signInFailed = false;
            m_gpState = GPState.Ready;
            SingletonMonoPersistent<GameApplication>.Instance.HasGameCenter = true;
            PlayerPrefs.SetInt(PLAY_AUTOSIGN, 1);
        } else {
            m_signInFailed = true;
            DebugUtils.DevAssert(true, "Failed getting Google Play Game Services");
            m_gpState = GPState.Unavailable;
            if (!PlayerPrefs.HasKey(PLAY_AUTOSIGN)) {
                PlayerPrefs.SetInt(PLAY_AUTOSIGN, 0);
            }
        }
    }

    public bool IsConnected() { return (m_gpState == GPState.Ready); }
    public bool IsConnecting() { return (m_gpState == GPState.Initializing); }
    public bool IsNotConnected() { return (m_gpState == GPState.Unavailable); }
    public bool DidSignInFail() { return m_signInFailed; }

    public void ReportFame(int fame) {
        if (IsConnected()) {
            Social.ReportScore(fame, LeaderboardKey, ReportingDone);
        }
    }
    private void ReportingDone(bool ok) {
    }

    public void ShowAchievements() {
        if (IsConnected()) {
            Social.ShowAchievementsUI();
        }
    }

    public void ShowLeaderboard() {
        if (IsConnected()) {
            PlayGamesPlatform.Instance.ShowLeaderboardUI(LeaderboardKey);
        }
    }
}
