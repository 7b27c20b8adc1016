/*
 * Shows a timed tutorial popup that plays a one-time intro jingle, fades a localized message in
 * and out, and slowly drifts, zooms and rotates a sprite. Init starts every tween and schedules
 * Finish after the given duration. Clicked cancels that schedule and finishes at once. Either way,
 * Finish reports the tutorial item as completed and destroys the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Random=UnityEngine.Random;

public class UIKenBurnsPopup : MonoBehaviour 
{	
    #region Member Variables

    [SerializeField] Image 	m_image;
    [SerializeField] Image 	m_frameImage;
    [SerializeField] Text 	m_text;

    TutorialItem m_ti;

    bool m_clicked;
    #endregion

    #region MonoBehaviour

    void Awake()
    {
        DebugUtils.Assert( m_image != null, "m_image" );
        DebugUtils.Assert( m_frameImage != null, "m_frameImage" );
        DebugUtils.Assert( m_text != null, "m_text" );
    }

    /// <summary>
    /// The flag is static and shared by all popups, so the intro jingle plays at most once while it
    /// stays set.
    /// </summary>
    static bool m_jinglePlayed = false;
    public void Init( TutorialItem ti, string imageName, string message, float duration  )
    {
		if( !SingletonMonoPersistent<AudioController>.Instance.AnyChannelPlaying( AudioGroupID.Jingles ) && !m_jinglePlayed )
		{
			SingletonMonoPersistent<AudioController>.Instance.PlayClipDelayed( AudioGroupID.Jingles, AudioID.Intro, 1f, 0.5f );
			m_jinglePlayed = true;
		}

        m_ti = ti;
        string text = LS.Get( message );

        // A lookup result of "missing", in any letter case, is shown as empty text.
        if( text.ToLower() == "missing" )
        {
            text = string.Empty;
        }

        m_text.text = text;
        
        // The zero-length tween hides the text at once. It then fades in over 0.5s after a 1s
        // delay, and fades out starting at 80% of the duration; for example, with a duration of 5
        // the fade-out runs from 4s to 4.5s.
        LeanTween.textAlpha( m_text.GetComponent<RectTransform>(), 0f, 0f ).setFrom( 0f );
        LeanTween.textAlpha( m_text.GetComponent<RectTransform>(), 1f, 0.5f ).setFrom( 0f ).setDelay(1f);
        LeanTween.textAlpha( m_text.GetComponent<RectTransform>(), 0f, 0.5f).setFrom(1f).setDelay( duration * 0.8f );

		// Moving to index 0 draws the popup behind its later siblings.
		transform.SetSiblingIndex( 0 );

        RectTransform kenBurnsImage = m_image.GetComponent<RectTransform>();

        m_image.sprite = Utilities.GetSpriteAsset( imageName );
        LeanTween.scale( kenBurnsImage, kenBurnsImage.localScale * 1.1f, duration);
            
        DebugUtils.Assert( transform.parent != null, "parent" );
        RectTransform parent =  transform.parent.GetComponent<RectTransform>();
        Vector3 parentPos = new Vector3( parent.rect.width / 2f, -parent.rect.height / 2f, 0f );

        // The image moves from the parent's centre to a random point within 30 units in x and y.
        // Its rotation starts at a random angle within ±3 degrees and drifts by up to 2 more.
        LeanTween.move( kenBurnsImage, parentPos + (Random.insideUnitSphere * 30f ).xy0(), duration).setFrom( parentPos );
		float rot = Random.Range( -3f, 3f );
		LeanTween.rotateZ( kenBurnsImage.gameObject, rot + Random.Range( -2f, 2f ), duration ).setFrom( rot );

        Invoke( "Finish", duration );
    }

    public void Clicked()
    {
        CancelInvoke( "Finish" );
        // Only tweens on the image are stopped; the text fades keep running until the object is
        // destroyed.
        LeanTween.cancel( m_image.gameObject );

        m_clicked = true;
        Finish();
    }

    void Finish()
    {
        TutorialEvents.NotifyTutorialCompleted( m_ti.ID );

        if( m_clicked )
        {
            Destroy( gameObject );
            return;
        }

        // On the timed path, the image and frame fade out over 0.4s and the object is destroyed
        // after 1s, while the click path destroys it immediately.
        LeanTween.alpha( m_image.GetComponent<RectTransform>(), 0f, 0.4f );
        LeanTween.alpha( m_frameImage.GetComponent<RectTransform>(), 0f, 0.4f );

        Destroy( gameObject, 1f );

    }
    #endregion
}
