using UnityEngine;

/// <summary>
/// A simple, general-purpose UI tweener intended for limited-scope UI tweening.
/// It's more flexible that iTween and can be used to tween 2d objects, rotations, etc.
/// I had to write it because iTween doesn't work for UI rotation for example.
/// 
/// Usage:
/// 1) Attach this component to the GameObject you want to tween.
/// 2) Set the tween parameters such as the type (i.e. rotation), when it starts, how long...
/// 3) Adjust the start & end time to alter when the tween starts and how long it lasts.
/// 
/// Notes:
/// 1) When using this component, you wont need a separate animation component in addition
/// to this.
/// 2) Unlike the Unity animation system, this component lets you have multiple animations
/// which all can be tweened seperately.
/// </summary>
public class SimpleTween : MonoBehaviour {
    public enum TweenType {
        Scale,
        Alpha,
        TextAlpha,
        Color,
        MoveX,
        MoveY,
        MoveZ,
        MoveLocalX,
        MoveLocalY,
        MoveLocalZ,
		ScaleX,
		ScaleY,
		ScaleZ,
    }

    /// <summary>
    /// Disable plays the tween once with no loop settings applied.
    /// </summary>
    public enum LoopType {
        Disable,
        Loop,
        LoopPingPong,
        LoopPingPongDelay
    }

    [SerializeField] TweenType m_tweenType = TweenType.Scale;
    [SerializeField] float m_amountFrom = 1.0f;
    [SerializeField] float m_amountTo = 1.0f;
    /// <summary>
    /// Only the Color type uses this, and that tween has no from value, so it starts from the
    /// current colour.
    /// </summary>
    [SerializeField] Color m_colorTo = Color.white;
    [SerializeField] float m_time = 1.0f;
    [SerializeField] LeanTweenType m_type = LeanTweenType.easeInOutElastic;
    [SerializeField] LoopType m_loopType = LoopType.LoopPingPong;
    /// <summary>
    /// Used only by Loop and LoopPingPong; LoopPingPongDelay always runs a single ping-pong per
    /// cycle.
    /// </summary>
    [SerializeField] int m_loopCount = -1;
    /// <summary>
    /// Applied only when greater than zero, so the -1 default means no delay.
    /// </summary>
    [SerializeField] float m_initialDelay = -1;
    [SerializeField] float m_delay = -1;

    /// <summary>
    /// Each enable starts a fresh tween from m_amountFrom.
    /// </summary>
    void OnEnable() {
        TweenMe();
    }

    /// <summary>
    /// This cancels every LeanTween tween on this GameObject, not only the one started here.
    /// </summary>
    void OnDisable() {
        LeanTween.cancel( gameObject );
    }

    /// <summary>
    /// Hooked up only for LoopPingPongDelay: after one there-and-back, restart, waiting m_delay
    /// seconds first when it is positive. Invoke looks TweenMe up by name, so renaming that method
    /// breaks the restart.
    /// </summary>
    void OnTweenComplete() {
        if( m_delay > 0 ) {
            Invoke( "TweenMe", m_delay );
        }
        else {
            TweenMe();
        }
    }

    void TweenMe() {
        LTDescr ltDescr = null;

        switch( m_tweenType ) {
            case TweenType.Scale:
                ltDescr = LeanTween.scale( gameObject, Vector3.one * m_amountTo, m_time ).setFrom( Vector3.one * m_amountFrom );
                break;

            case TweenType.ScaleX:
                ltDescr = LeanTween.scaleX( gameObject, m_amountTo, m_time ).setFrom( m_amountFrom );
                break;

            case TweenType.ScaleY:
                ltDescr = LeanTween.scaleY( gameObject, m_amountTo, m_time ).setFrom( m_amountFrom );
                break;

            case TweenType.ScaleZ:
                ltDescr = LeanTween.scaleZ( gameObject, m_amountTo, m_time ).setFrom( m_amountFrom );
                break;

            case TweenType.Alpha:
                {
                    // CanvasGroup takes precedence, then Image, then the GameObject itself.
                    CanvasGroup cg = gameObject.GetComponent<CanvasGroup>();
                    if( cg != null ) {
                        ltDescr = LeanTween.alpha( cg, m_amountTo, m_time ).setFrom( m_amountFrom );
                    }
                    else {
                        UnityEngine.UI.Image img = gameObject.GetComponent<UnityEngine.UI.Image>();
                        if( img != null ) {
                            ltDescr = LeanTween.alpha( img.rectTransform, m_amountTo, m_time ).setFrom( m_amountFrom );
                        }
                        else {
                            ltDescr = LeanTween.alpha( gameObject, m_amountTo, m_time ).setFrom( m_amountFrom );
                        }
                    }
                }
                break;

            case TweenType.TextAlpha:
                {
                    // Without a RectTransform no tween is created, and the settings below are
                    // skipped.
                    RectTransform rt = gameObject.GetComponent<RectTransform>();
                    if( rt != null ) {
                        ltDescr = LeanTween.textAlpha( rt, m_amountTo, m_time ).setFrom( m_amountFrom );
                    }
                }
                break;

            case TweenType.Color:
                {
                    UnityEngine.UI.Image img = gameObject.GetComponent<UnityEngine.UI.Image>();
                    if( img != null ) {
                        ltDescr = LeanTween.color( img.rectTransform, m_colorTo, m_time );
                    }
                    else {
                        ltDescr = LeanTween.color( gameObject, m_colorTo, m_time );
                    }
                }
                break;

            case TweenType.MoveX:
                ltDescr = LeanTween.moveX( gameObject, m_amountTo, m_time ).setFrom( m_amountFrom );
                break;

            case TweenType.MoveY:
                ltDescr = LeanTween.moveY( gameObject, m_amountTo, m_time ).setFrom( m_amountFrom );
                break;

            case TweenType.MoveZ:
                ltDescr = LeanTween.moveZ( gameObject, m_amountTo, m_time ).setFrom( m_amountFrom );
                break;

            case TweenType.MoveLocalX:
                ltDescr = LeanTween.moveLocalX( gameObject, m_amountTo, m_time ).setFrom( m_amountFrom );
                break;

            case TweenType.MoveLocalY:
                ltDescr = LeanTween.moveLocalY( gameObject, m_amountTo, m_time ).setFrom( m_amountFrom );
                break;

            case TweenType.MoveLocalZ:
                ltDescr = LeanTween.moveLocalZ( gameObject, m_amountTo, m_time ).setFrom( m_amountFrom );
                break;
        }

        // Types that create no tween leave ltDescr null, so ease, loop and delay are skipped.
        if( ltDescr != null ) {
            // Ignores Time.timeScale, so the tween keeps running while the game is slowed or
            // paused.
            ltDescr = ltDescr.setIgnoreTimeScale( true );

            ltDescr = ltDescr.setEase( m_type );
            if( m_loopType == LoopType.LoopPingPongDelay ) {
                // One ping-pong and then completion; OnTweenComplete starts the next cycle, which
                // is how m_delay fits in between cycles.
                ltDescr = ltDescr.setLoopPingPong( 1 );
                ltDescr = ltDescr.setOnComplete( OnTweenComplete );
            }
            else {
                if( m_loopType == LoopType.LoopPingPong ) {
                    ltDescr = ltDescr.setLoopPingPong( m_loopCount );
                }

                if( m_loopType == LoopType.Loop ) {
                    ltDescr = ltDescr.setLoopClamp( m_loopCount );
                }
            }

            // This runs on every TweenMe call, restarts included, so each LoopPingPongDelay cycle
            // waits m_delay plus m_initialDelay.
            if( m_initialDelay > 0 ) {
                ltDescr = ltDescr.setDelay( m_initialDelay );
            }
        }
    }
}
