/*
 * Shows one tutorial message at a time; the popup hides itself in Awake and appears on
 * ShowMessage. ShowMessage formats the text and puts exactly one layer name into Layers, then
 * hands itself to UIShowHideChildren, which reads Layers through the interface. CloseClicked hides
 * the popup and reports the stored tutorial item's ID as completed, so ShowMessage must have run
 * first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UITutorialMsgPopup : SingletonMono<UITutorialMsgPopup>, UIShowHideChildrenLayerIfc
{
    [SerializeField] private Text m_messageText;

    private TutorialItem m_ti;

    private HashSet<string> m_layers = new HashSet<string>();
    public HashSet<string> Layers { get { return m_layers; } }

    private static readonly string Lady = "lady";
    private static readonly string DJ = "dj";
    private static readonly string Sam = "sam";

    private static readonly string DJMagic = ".dj.";
    private static readonly string SamMagic = ".sam.";

    protected void Awake()
    {
        base.Awake();
        DebugUtils.Assert(m_messageText != null, "m_messageText");
        gameObject.SetActive(false);
    }

    public void ShowMessage(TutorialItem ti, string header, string msg)
    {
        m_layers.Clear();

        m_ti = ti;
        gameObject.SetActive(true);

        m_messageText.text = LS.Format(msg);

        // The marker search runs on the raw msg, not the formatted text. A message containing both
        // markers gets only the DJ layer, because that check comes first.
        if(msg.IndexOf(DJMagic) != -1)
        {
            m_layers.Add(DJ);
        } else if(msg.IndexOf(SamMagic) != -1)
        {
            m_layers.Add(Sam);
        } else
        {
            m_layers.Add(Lady);
        }

        UIShowHideChildren.ShowHideChildren(this);
    }

    public void CloseClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        gameObject.SetActive(false);
        TutorialEvents.NotifyTutorialCompleted(m_ti.ID);
    }

    GameObject UIShowHideChildrenLayerIfc.gameObject { get { return this.gameObject; } }
}
