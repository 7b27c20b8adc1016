/*
 * Plays a random welcome jingle when the mission welcome layout opens. The jingle is faded out
 * when the popup closes or when a card inside it leaves for the map, and keeping its channel makes
 * that fade run only once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMissionWelcomePopup : MonoBehaviour
{
    /// <summary>
    /// Channel of the jingle; null before one starts and after it has been faded.
    /// </summary>
    AudioChannel    m_audioChannel;

    void OnEnable()
    {
        // Systems are not setup yet
        if (!SingletonMonoPersistent<GameApplication>.Created) {
            return;
        }

        if (UIShowHide.CurrentLayout == Layout.missionWelcome) {
            // Seeded from time since start, so 1.5 s gives seed 150000. The first roll picks clip
            // 0 half the time; otherwise a second roll splits between clips 1 and 2, a quarter
            // each.
            UnityEngine.Random.seed = (int)(Time.realtimeSinceStartup * 100000);
            if (UnityEngine.Random.Range(0, 2) == 0) {
                m_audioChannel = SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Jingles, AudioID.MissionWelcome0, 1.0f);
            } else if (UnityEngine.Random.Range(0, 2) == 0) {
                m_audioChannel = SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Jingles, AudioID.MissionWelcome1, 1.0f);
            } else {
                m_audioChannel = SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Jingles, AudioID.MissionWelcome2, 1.0f);
            }
        }
    }

	protected void Update()
	{
        // Systems are not setup yet
        if (!SingletonMonoPersistent<GameApplication>.Created) {
            return;
        }

        if (UIShowHide.CurrentLayout != Layout.map) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                CloseClicked();
            }
        }
	}

    public void CloseClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        FadeMissionWelcomeSound();
        UIShowHide.AuxChangeLayout(Layout.back, true);
    }

    public void FadeMissionWelcomeSound()
    {
        if (m_audioChannel != null) {
            SingletonMonoPersistent<AudioController>.Instance.FadeClip(m_audioChannel, 0.9f);
            m_audioChannel = null;
        }
    }
}
