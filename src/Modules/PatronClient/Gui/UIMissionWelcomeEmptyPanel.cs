/*
 * Placeholder for a daily mission group that has no mission, offering to spawn one by watching a
 * video ad or by paying premium. Update recomputes every frame which countdown to show and whether
 * the ad button is available, and applies the result through layers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMissionWelcomeEmptyPanel : MonoBehaviour, UIShowHideChildrenLayerIfc
{
    [SerializeField]
    private Text m_premiumAmount;
    [SerializeField]
    private Text m_timeText;

    private MissionType m_dailyType;

    static readonly string VideoButton = "videoButton";
    static readonly string VideoWait = "videoWait";
    static readonly string SpawnWait = "spawnWait";

    // UIShowHideChildrenLayerIfc
    //
    private HashSet<string> m_layers = new HashSet<string>();
    public HashSet<string> Layers { get { return m_layers; } }
    
    public void Init(MissionType dailyType)
    {
        m_dailyType = dailyType;

        m_premiumAmount.text = ConfigConsts.Inst.PremiumCostForDaily.ToString ();
    }
    
    protected void Update()
    {
        m_layers.Clear();
        // Shows the sooner countdown. Mission 300 s and ad 120 s shows the ad wait of 120 s;
        // mission 300 s and ad 0 s shows the mission wait of 300 s plus the ad button; both at 0
        // shows only the ad button and leaves the time text unchanged.
        var secondsToMission = (m_dailyType == MissionType.dailyTrade) ? StateData.Inst.SecondsToNextDailyTrade() : StateData.Inst.SecondsToNextDailyFight();
        var secondsToAd = StateData.Inst.SecondsToNextAdAvailable();
        if (secondsToMission > 0 && (secondsToMission <= secondsToAd || secondsToAd <= 0)) {
            m_layers.Add(SpawnWait);
            m_timeText.text = Utilities.TimeToLocalizedString(secondsToMission, true);
        } else if (secondsToAd > 0) {
            m_layers.Add(VideoWait);
            m_timeText.text = Utilities.TimeToLocalizedString(secondsToAd, true);
        }
        if (secondsToAd <= 0) {
            m_layers.Add(VideoButton);
        }
        UIShowHideChildren.ShowHideChildren(this);
    }
    
    public void AdClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        SingletonMonoPersistent<VideoAdHub>.Instance.RequestVideo(m_dailyType);
    }
    
    public void PremiumClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        // The cost is checked against the wallet before spawning, and too little premium opens the
        // out-of-premium layout instead.
        if (ConfigConsts.Inst.PremiumCostForDaily > StateWallet.Inst.Premium) {
            UIShowHide.AuxChangeLayout(Layout.outOfPremium, true);
        } else {
            GameSpawnDailyMissionForPremium.DoIt(m_dailyType);
        }
    }
    
    UnityEngine.GameObject UIShowHideChildrenLayerIfc.gameObject { get { return gameObject; } }
}
