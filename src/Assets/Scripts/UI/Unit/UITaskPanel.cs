/*
 * One task row: SetState picks the checkbox sprite by state and tints both the icon and the text
 * with the given color.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITaskPanel : MonoBehaviour
{
    public enum TaskState
    {
        /// <summary>
        /// Invalid matches no case in SetState, so the sprite stays as it was and only the color is
        /// applied.
        /// </summary>
        Invalid = -1,
        Checked = 0,
        Unchecked,
        UncheckedHighlight

    }

    [SerializeField] private Text m_taskText;
    [SerializeField] private Image m_completedImage;

    public Text TaskText { get { return m_taskText; } }
    public Image CompletedImage { get { return m_completedImage; } }

    protected void Awake()
    {
        DebugUtils.Assert(m_taskText != null, "m_taskText is null");
        DebugUtils.Assert(m_completedImage != null, "m_completedIcon is null");
    }

    public void SetState(TaskState state, Color color)
    {
        switch (state)
        {
            case TaskState.Checked:
                m_completedImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PANELS + UIPaths.IconChecked);
                break;

            case TaskState.Unchecked:
                m_completedImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PANELS + UIPaths.IconUnchecked);
                break;

            case TaskState.UncheckedHighlight:
                m_completedImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PANELS + UIPaths.IconUncheckedHighlight);
                break;

        }

        // The color is applied after the switch for every state, including ones with no sprite
        // case.
        m_completedImage.color = color;
        m_taskText.color = color;
    }
}
