/*
 * Picks a graphics performance level from 0 to 4 on Android devices that have no entry in the
 * config's DevicePerfs table, and scales touch selection radius, combat zoom and drag threshold by
 * physical screen size. Frame times are sampled in Update while the combat start popup is open,
 * giving a quick estimate that is applied but not saved, and again across a whole combat, where
 * CombatEnded averages them and saves the result as AndroidPerfLevel. A level stored by the user
 * through SetAndroidUserPerfLevel outranks the measured one in InitAndroidPerf and
 * GetCurrentAndroidPerfLevel. Each shown path applies a level through SetAndroidPerfMode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AndroidHub : SingletonMono<AndroidHub> {

    /// <summary>
    /// True while the combat start popup is being sampled; Update applies a provisional level once
    /// enough frames are in.
    /// </summary>
    private bool m_measureCombatStart = false;
    /// <summary>
    /// True from CombatStarted until CombatEnded when no measured level is stored yet, so samples
    /// cover the whole combat.
    /// </summary>
    private bool m_measureCombat = false;
    /// <summary>
    /// Per-frame durations in seconds; null until the first measurement begins.
    /// </summary>
    private List<float> m_updateTimes = null;
    /// <summary>
    /// -1 means no previous timestamp, so the first measured Update adds no sample.
    /// </summary>
    private float m_previousTime = -1;

    /// <summary>
    /// The first Update after measuring starts records no sample, so the 12th sample arrives on the
    /// 13th Update; two are then dropped and ten averaged.
    /// </summary>
    const int NumberOfFramesRequired = 12;
    /* ^
        ^^^^^^^^
        |||||||| Idle, tutorial, save, reset
        |||||||0 Going to map
        ||||||0  Loading map
        |||||0   Rendering map
        ||||0    Environment
        |||0     LevelBuild 1
        ||0      LevelBuild 2 // We never consider these frames in the level
        |0       Combat start popup
        0        Combat start done
    ------> t*/

    public void CombatStartPopupOpened() {
        m_measureCombatStart = false;
        m_measureCombat = false;
        // Devices listed in DevicePerfs are configured from that table and are not measured here.
        if (ConfigManager.Instance.ConfigData.DevicePerfs.ContainsKey(GameApplication.GetDeviceModel())) {
            return; // Big device, don't adjust
        }

        if (StateManager.Instance.Settings.AndroidPerfLevel != -1 ||
        StateManager.Instance.Settings.AndroidUserPerfLevel != -1) {
            return; // We measured before, don't measure again
        }
        // Measuring starts only if neither a measured nor a user level is stored; while it runs,
        // AllowCombatStartButton returns false.
        m_updateTimes = new List<float>();
        m_measureCombatStart = true;
        m_previousTime = -1;
    }
    public void CombatStartPopupClosed() {
        m_measureCombatStart = false;
    }
    public bool AllowCombatStartButton() {
        return (m_measureCombatStart == false);
    }

    public void CombatStarted() {
        // A fresh list discards any popup samples; the combat is measured only when no measured
        // level is saved, even if a user level exists.
        m_updateTimes = new List<float>();
        m_measureCombatStart = false;
        m_previousTime = -1;
        if (StateManager.Instance.Settings.AndroidPerfLevel == -1) {
            m_measureCombat = true;
        }
    }
    public void CombatEnded() {
        if (m_measureCombat) {
            // Calls RemoveFirst up to NumberOfFramesRequired - 2 = 10 times; the Count check stops
            // early on very short combats.
            for (int i = 0; i < (NumberOfFramesRequired - 2); ++i) {
                if (m_updateTimes.Count > 0) {
                    m_updateTimes.RemoveFirst(); // Test different frames of the game
                }
            }
            float total = 0;
            for (int i = 0; i < m_updateTimes.Count; ++i) {
                total += m_updateTimes[i];
            }
            // With no samples left this is 0/0 = NaN, every threshold comparison fails and level 0
            // is chosen.
            float averageUpdateTime = total / m_updateTimes.Count;
            int androidPerfLevel = GetAndroidPerfLevel(averageUpdateTime);
            // Unlike the popup estimate, this result is saved, so later popups and combats no
            // longer measure.
            StateManager.Instance.Settings.AndroidPerfLevel = androidPerfLevel;
            StateManager.Instance.SaveSettings();
            SetAndroidPerfMode(StateManager.Instance.Settings.AndroidPerfLevel);
            m_measureCombatStart = false;
            m_measureCombat = false;
        }
    }

    void Update() {
        if (m_measureCombatStart || m_measureCombat) {
            // Time.realtimeSinceStartup is not affected by Time.timeScale, so pauses or slow
            // motion do not skew the samples.
            if (m_previousTime > 0) {
                m_updateTimes.Add(Time.realtimeSinceStartup - m_previousTime);
            }
            m_previousTime = Time.realtimeSinceStartup;
        }

        // Provisional result: applied at once but not saved, so CombatStarted still measures the
        // full combat.
        if (m_measureCombatStart && m_updateTimes.Count >= NumberOfFramesRequired) {
            m_updateTimes.RemoveFirst(); // Remove the big scene load times
            m_updateTimes.RemoveFirst();
            float total = 0;
            for (int i = 0; i < m_updateTimes.Count; ++i) {
                total += m_updateTimes[i];
            }
            float averageUpdateTime = total / m_updateTimes.Count;
            int androidPerfLevel = GetAndroidPerfLevel(averageUpdateTime);
            SetAndroidPerfMode(androidPerfLevel);
            m_measureCombatStart = false;
        }
    }

    /// <summary>
    /// Tests thresholds from level 4 down and returns the first one the average frame time is
    /// below, so shorter frames give higher levels; an average at or above AndroidPerf1Treshold
    /// gives 0.
    /// </summary>
    private int GetAndroidPerfLevel(float averageUpdateTime) {
        if (averageUpdateTime < ConfigConsts.Inst.AndroidPerf4Treshold) {
            return 4;
        } else if (averageUpdateTime < ConfigConsts.Inst.AndroidPerf3Treshold) {
            return 3;
        } else if (averageUpdateTime < ConfigConsts.Inst.AndroidPerf2Treshold) {
            return 2;
        } else if (averageUpdateTime < ConfigConsts.Inst.AndroidPerf1Treshold) {
            return 1;
        }
        return 0;
    }

    public void SetAndroidUserPerfLevel(int androidPerfLevel) {
        // Clamps to 0..4, so 7 is stored as 4.
        androidPerfLevel = Mathf.Clamp(androidPerfLevel, 0, 4);
        StateManager.Instance.Settings.AndroidUserPerfLevel = androidPerfLevel;
        StateManager.Instance.SaveSettings();
        SetAndroidPerfMode(StateManager.Instance.Settings.AndroidUserPerfLevel);
    }

    private void SetAndroidPerfMode(int androidPerfLevel) {
        // Maps the level to the configured DevicePerfLevel and Unity quality index.
        androidPerfLevel = Mathf.Clamp(androidPerfLevel, 0, 4);
        int perfLevel = 0;
        int qualityLevel = 0;

        switch (androidPerfLevel) {
            case 0: perfLevel = ConfigConsts.Inst.AndroidPerf0PerfLevel; qualityLevel = ConfigConsts.Inst.AndroidPerf0QualityLevel; break;
            case 1: perfLevel = ConfigConsts.Inst.AndroidPerf1PerfLevel; qualityLevel = ConfigConsts.Inst.AndroidPerf1QualityLevel; break;
            case 2: perfLevel = ConfigConsts.Inst.AndroidPerf2PerfLevel; qualityLevel = ConfigConsts.Inst.AndroidPerf2QualityLevel; break;
            case 3: perfLevel = ConfigConsts.Inst.AndroidPerf3PerfLevel; qualityLevel = ConfigConsts.Inst.AndroidPerf3QualityLevel; break;
            case 4: perfLevel = ConfigConsts.Inst.AndroidPerf4PerfLevel; qualityLevel = ConfigConsts.Inst.AndroidPerf4QualityLevel; break;
        }
        SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel = perfLevel;
        QualitySettings.SetQualityLevel(qualityLevel);
        // A DevicePerfLevel below 4 caps shader LOD at 200; otherwise the cap is lifted to 9999.
        if (perfLevel < 4) {
            Shader.globalMaximumLOD = 200;
        } else {
            Shader.globalMaximumLOD = 9999;
        }
    }

    /// <summary>
    /// Priority is device config, then user level, then measured level; with none stored nothing is
    /// changed.
    /// </summary>
    public void InitAndroidPerf() {
        var conf = ConfigManager.Instance.ConfigData.GetDevicePerf(GameApplication.GetDeviceModel());
        if (conf != null) {
            return; // The config will set the perf level
        } else if (StateManager.Instance.Settings.AndroidUserPerfLevel != -1) {
            SetAndroidPerfMode(StateManager.Instance.Settings.AndroidUserPerfLevel);
        } else if (StateManager.Instance.Settings.AndroidPerfLevel != -1) {
            SetAndroidPerfMode(StateManager.Instance.Settings.AndroidPerfLevel);
        }
    }

    public void ResetAndroidPerf() {
        // Clears only the measured level, so a stored user level is re-applied and the next combat
        // is measured again.
        StateManager.Instance.Settings.AndroidPerfLevel = -1;
        StateManager.Instance.SaveSettings();
        InitAndroidPerf();
        InitAndroidSelectRadius();
    }

    public bool AllowUserConfiguredAndroidPerfLevel() {
        if (ConfigManager.Instance.ConfigData.DevicePerfs.ContainsKey(GameApplication.GetDeviceModel())) {
            return false; // Don't allow perf levels switching on big devices
        }
        return true;
    }

    public int GetCurrentAndroidPerfLevel() {
        if (StateManager.Instance.Settings.AndroidUserPerfLevel != -1) {
            return StateManager.Instance.Settings.AndroidUserPerfLevel;
        } else if (StateManager.Instance.Settings.AndroidPerfLevel != -1) {
            return StateManager.Instance.Settings.AndroidPerfLevel;
        } else {
            // Uses the same priority as InitAndroidPerf but skips the device config check.
            return 2; // default is 2
        }
    }

    public void InitAndroidSelectRadius() {
        if (ConfigManager.Instance.ConfigData.DevicePerfs.ContainsKey(GameApplication.GetDeviceModel())) {
            return; // Don't adjust
        }
        float screenInches = GetScreenInches();
        // Position of the clamped screen size between the inch bounds, 0..1 because
        // GetScreenInches clamps to the same bounds; with bounds of 4 and 10 inches a 7-inch
        // screen gives 0.5, halfway between the low and high radius.
        float lerp = (screenInches - ConfigConsts.Inst.AndroidSelectRadiusLowInches) /
                     (ConfigConsts.Inst.AndroidSelectRadiusHiInches - ConfigConsts.Inst.AndroidSelectRadiusLowInches);
        float newRadius = Mathf.Lerp(ConfigConsts.Inst.AndroidSelectRadiusLowRadius,
                                     ConfigConsts.Inst.AndroidSelectRadiusHiRadius, lerp);
        SingletonMonoPersistent<GameApplication>.Instance.SelectRadius = newRadius;
    }
    public void InitAndroidCombatZoom() {
        if (ConfigManager.Instance.ConfigData.DevicePerfs.ContainsKey(GameApplication.GetDeviceModel())) {
            return; // Don't adjust
        }
        float screenInches = GetScreenInches();
        // Reuses the select radius inch bounds, so zoom follows the same screen size scale.
        float lerp = (screenInches - ConfigConsts.Inst.AndroidSelectRadiusLowInches) /
                     (ConfigConsts.Inst.AndroidSelectRadiusHiInches - ConfigConsts.Inst.AndroidSelectRadiusLowInches);
        float newZoom = Mathf.Lerp(ConfigConsts.Inst.AndroidCombatZoomLow, ConfigConsts.Inst.AndroidCombatZoomHi, lerp);
        SingletonMonoPersistent<GameApplication>.Instance.DefaultCombatZoom = newZoom;
    }
    public void InitAndroidDragTreshold() {
        // Unlike the radius and zoom setters this also runs on DevicePerfs devices; the int cast
        // truncates the threshold to whole pixels.
        float screenInches = GetScreenInches();
        float lerp = (screenInches - ConfigConsts.Inst.AndroidSelectRadiusLowInches) /
                     (ConfigConsts.Inst.AndroidSelectRadiusHiInches - ConfigConsts.Inst.AndroidSelectRadiusLowInches);
        float newTreshold = Mathf.Lerp(ConfigConsts.Inst.AndroidDragTresholdLow, ConfigConsts.Inst.AndroidDragTresholdHi, lerp);
        UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = (int)newTreshold;
    }

    private float GetScreenInches() {
        // 1920x1080 gives a diagonal of about 2203 pixels, which at 440 dpi is about 5.0 inches
        // before clamping.
        float screenDiameterPix = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);
        // Screen.dpi is 0 when Unity cannot read it; the division then gives infinity and the
        // clamp returns the high bound.
        float screenInches = screenDiameterPix / Screen.dpi;
        return Mathf.Clamp(screenInches, ConfigConsts.Inst.AndroidSelectRadiusLowInches,
                           ConfigConsts.Inst.AndroidSelectRadiusHiInches);
    }
}
