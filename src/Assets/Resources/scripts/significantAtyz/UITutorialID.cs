/*
 * Registers a UI element with the TutorialManager singleton under its configured ID, along with
 * its edge, offset, parent and screen offsets, and keeps the ID the manager returns so it can
 * unregister that ID on disable. When sibling indexing is on, OnEnable does not register until
 * LateRegisterUIID has been called once; after that, every enable registers again. The component
 * also drives an optional highlight image: ShowHighlight sets whether it should be visible, and
 * Update keeps that in step with the object's own active state. The highlight runs either a
 * looping alpha blink or a repeating press-and-pause scale cycle, and m_show and m_animating stop
 * the tweens from being started twice.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITutorialID : MonoBehaviour
{
    [SerializeField]
    string 						m_tutorialID = string.Empty;

    [SerializeField]
    float 						m_tutorialOffset = 0.5f;

    [SerializeField]
    TutorialManager.TutorialEdge m_tutorialEdge;

    [SerializeField]
    bool 						m_allowMultiple;

    [SerializeField]
    bool						m_useSiblingIndex;

    [SerializeField]
    Transform					m_parent;

    [SerializeField]
    Image						m_tutorialHighlight;

    [SerializeField]
    TutorialHighlightType       m_highlightType;

    [SerializeField]
    float                       m_screenOffsetX; 
    [SerializeField]
    float                       m_screenOffsetY; 

    bool						m_registered = false;
    /// <summary>
    /// Holds the serialized ID, because m_tutorialID is overwritten by the manager's return value
    /// and every later registration must pass the original.
    /// </summary>
    string						m_originalID;
    /// <summary>
    /// Set once LateRegisterUIID has run, so later OnEnable calls register even when sibling
    /// indexing is on.
    /// </summary>
    bool                        m_persistentRegister;

    bool                        m_show;
    bool                        m_animating;

    public enum TutorialHighlightType
    {
        Blink,
        Tap,
    }

    void Awake()
    {
		// RegisterUIID has the same guard, so whichever of the two runs first captures the
		// serialized ID.
		if( m_originalID == null )
        {
            m_originalID = m_tutorialID;
        }

        if( m_tutorialHighlight != null )
        {
            m_tutorialHighlight.gameObject.SetActive( false );
        }
    }

    void OnEnable()
    {
        // With sibling indexing, registration waits until LateRegisterUIID is called.
        if( !m_useSiblingIndex || m_persistentRegister )
        {
            RegisterUIID();
        }
    }

    public void LateRegisterUIID()
    {
        if( m_useSiblingIndex )
        {
            RegisterUIID();
            m_persistentRegister = true;
        }
    }

    public void RegisterUIID()
    {
        if( m_originalID == null )
        {
            m_originalID = m_tutorialID;
        }

        // If either singleton is missing, registration is skipped and m_registered stays false, so
        // OnDisable will not try to unregister.
        if( SingletonMonoPersistent<GameApplication>.Created && SingletonMono<TutorialManager>.Created )
        {
            m_tutorialID = SingletonMono<TutorialManager>.Instance.RegisterUIID( m_originalID, this, m_tutorialEdge, m_tutorialOffset, m_parent, m_allowMultiple, m_useSiblingIndex, m_screenOffsetX, m_screenOffsetY );
            m_registered = true;
        }

        if( m_tutorialHighlight != null )
        {
            // The component is added only when absent, so repeated registration does not stack
            // copies.
            if( m_tutorialHighlight.gameObject.GetComponent<IgnoreRaycast>() == null )
            {
                m_tutorialHighlight.gameObject.AddComponent<IgnoreRaycast>();
            }

            m_tutorialHighlight.gameObject.SetActive( false );
        }
    }

    void OnDisable()
    {
        CancelInvoke( "HandAnimation" );
        // Clearing the flag lets UpdateAnimation start the tweens again after the object is
        // re-enabled.
        m_animating = false;

        if( SingletonMonoPersistent<GameApplication>.Created && SingletonMono<TutorialManager>.Created && m_registered )
        {
            // Unregisters the ID the manager returned, not the original one.
            SingletonMono<TutorialManager>.Instance.UnregisterUIID( m_tutorialID );
            m_registered = false;
        }
		
		if( m_tutorialHighlight != null )
		{
            LeanTween.cancel( m_tutorialHighlight.gameObject );
			m_tutorialHighlight.gameObject.SetActive( false );
		}
    }

    public void ShowHighlight( bool show )
    {
        if( m_tutorialHighlight != null )
        {
            m_show = show;
            // The highlight is shown only when it is requested and this object itself is active.
            m_tutorialHighlight.gameObject.SetActive( show && gameObject.activeSelf );

            if( show )
            {
                UpdateAnimation();
            }
            else
            {
                LeanTween.cancel( m_tutorialHighlight.gameObject );
                m_animating = false;
            }
        }
    }

    public void UpdateAnimation()
    {
        if( m_show && !m_animating && gameObject.activeSelf )
        {

            if( m_highlightType == TutorialHighlightType.Blink ) 
            {
                // Alpha is reset to 1 first, so the loop runs from 1 down to 0.2 and back, taking
                // 0.5s each way, and ignores time scale so it keeps running while the game is
                // paused.
                m_tutorialHighlight.color = new Color( m_tutorialHighlight.color.r, m_tutorialHighlight.color.g, m_tutorialHighlight.color.b, 1f );
                LeanTween.alpha( m_tutorialHighlight.rectTransform, 0.2f, 0.5f ).setLoopPingPong().setEase( LeanTweenType.easeInOutQuad ).setIgnoreTimeScale(true);	
            }
            else
            {
                // Tap type: HandAnimation and HandAnimationTrigger call each other through
                // onComplete, which forms an endless press-and-pause cycle.
                HandAnimation();
            }

            m_animating = true;
        }
    }

    public void HandAnimationTrigger()
    {
        // A scale tween from one to one changes nothing visible and works as a 1.5s pause before
        // the next press.
        LeanTween.scale(m_tutorialHighlight.rectTransform, Vector3.one, 1.5f).setFrom(Vector3.one).setOnComplete(HandAnimation).setIgnoreTimeScale(true);
    }

    public void HandAnimation()
    {
        // Squashes the scale to (0.98, 0.85, 0.98) over 0.2s and back once, then hands over to the
        // pause tween.
        LeanTween.scale( m_tutorialHighlight.rectTransform, new Vector3( 0.98f, 0.85f, 0.98f ), 0.2f ).setFrom( Vector3.one ).setLoopPingPong( 1 ).setOnComplete( HandAnimationTrigger ).setIgnoreTimeScale(true);
    }

    void Update()
    {
        if( m_tutorialHighlight != null )
        {
            // Reapplied every frame, so the highlight follows changes in the object's active state
            // even without a call to ShowHighlight.
            m_tutorialHighlight.gameObject.SetActive( m_show && gameObject.activeSelf );
            UpdateAnimation();
        }
    }
}
