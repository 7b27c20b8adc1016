/*
 * Connects the Fyber plugin's rewarded video flow to the game. Start initialises the SDK.
 * RequestVideo stores the daily mission type, shows the "videoPopUp" layout and requests a
 * rewarded video. After that, the static FyberCallback events drive the flow; they are subscribed
 * in OnEnable and removed in OnDisable. An available rewarded video is started at once, and audio
 * is muted while it plays. A finished video that closed after completion grants the reward for the
 * stored mission type. Every failure callback unmutes audio and switches to the
 * "videoNotAvailablePopUp" layout.
 */
using FyberPlugin;
using UnityEngine;

public class VideoAdHub : SingletonMonoPersistent<VideoAdHub>
{
    private const string IxvaraAppID = "YOUR_FYBER_APP_ID";

    /// <summary>
    /// Written by RequestVideo and read in OnAdFinished. A second request before the first finishes
    /// overwrites it, so only the latest mission type is rewarded.
    /// </summary>
    private MissionType m_dailyType;


    protected void OnEnable()
    {
        FyberCallback.AdAvailable += OnAdAvailable;
        FyberCallback.AdNotAvailable += OnAdNotAvailable;
        FyberCallback.AdStarted += OnAdStarted;
        FyberCallback.AdFinished += OnAdFinished;

        FyberCallback.RequestFail += OnRequestFail;
        FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
    }

    /// <summary>
    /// Unsubscribing keeps a disabled instance from reacting to SDK events; each handler here
    /// matches one added in OnEnable.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        FyberCallback.AdAvailable -= OnAdAvailable;
        FyberCallback.AdNotAvailable -= OnAdNotAvailable;
        FyberCallback.AdStarted -= OnAdStarted;
        FyberCallback.AdFinished -= OnAdFinished;

        FyberCallback.RequestFail -= OnRequestFail;
        FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
    }

    protected void Start()
    {
        Fyber.With(IxvaraAppID).Start();
    }

    // --- external --------------------------------------------
    public void RequestVideo(MissionType dailyType)
    {
        m_dailyType = dailyType;
        UIShowHide.AuxChangeLayout("videoPopUp", true);
        RewardedVideoRequester.Create().Request();
    }

    // --- callbacks --------------------------------------------
    public void OnAdAvailable(Ad ad)
    {
        SingletonMonoPersistent<AudioController>.Instance.Mute(false);
        switch (ad.AdFormat)
        {
            case AdFormat.REWARDED_VIDEO:
                {
                    ad.Start();
                    break;
                }
        }
    }

    public void OnAdNotAvailable(AdFormat adFormat)
    {
        SingletonMonoPersistent<AudioController>.Instance.Mute(false);
        switch (adFormat)
        {
            case AdFormat.REWARDED_VIDEO:
                {
                    break;
                }
        }
        UIShowHide.AuxChangeLayout("videoNotAvailablePopUp", false);
    }

    private void OnAdStarted(Ad ad)
    {
        SingletonMonoPersistent<AudioController>.Instance.Mute(true);
        switch (ad.AdFormat)
        {
            case AdFormat.REWARDED_VIDEO:
                {
                    break;
                }
        }
    }

    private void OnAdFinished(AdResult result)
    {
        SingletonMonoPersistent<AudioController>.Instance.Mute(false);
        if (result.Status == AdStatus.OK)
        {
            switch (result.AdFormat)
            {
                case AdFormat.REWARDED_VIDEO:
                    {
                        // The reward needs all three checks: OK status, rewarded video format and
                        // the "CLOSE_FINISHED" message. Any other close only returns to the layout
                        // below.
                        if (result.Message == "CLOSE_FINISHED")
                            GameClaimRewardForWatchingAd.DoIt(m_dailyType);
                        break;
                    }
            }
        }
        // Runs for every finish result, including errors, so the player always leaves the video
        // popup.
        UIShowHide.AuxChangeLayout("back", true);
    }

    public void OnRequestFail(RequestError error)
    {
        SingletonMonoPersistent<AudioController>.Instance.Mute(false);
        UIShowHide.AuxChangeLayout("videoNotAvailablePopUp", false);
    }

    public void OnNativeExceptionReceivedFromSDK(string message)
    {
        SingletonMonoPersistent<AudioController>.Instance.Mute(false);
        UIShowHide.AuxChangeLayout("videoNotAvailablePopUp", false);
    }
}
