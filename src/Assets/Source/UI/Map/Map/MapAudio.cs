/*
 * Plays the map screen's ambient sound: two wind loops and two garage loops, cross-faded by which
 * UI layout is showing, plus music started now and then. FixedUpdate waits until the MapConvoy and
 * AudioController singletons exist, then zeroes both fade levels once and calls UpdateStormSound
 * on every later step. A loop channel that is missing or invalid is started, and its volume is set
 * from the next step onward. EnteringCombat raises a flag that halts all further updates and fades
 * every channel held. OnEnable clears the initialized flag, so re-enabling repeats the wait.
 */
using UnityEngine;

///////////////////////////////////////////////////////////////////////////////
/// class : MapAudio
///	description : map audio logic
///////////////////////////////////////////////////////////////////////////////
public class MapAudio : SingletonMono<MapAudio>
{
	AudioChannel	m_channelWind;
	AudioChannel	m_channelHeavyWind;
	/// <summary>
	/// Fade level shared by both wind channels. It moves by Time.deltaTime / 5 per step, so a full
	/// fade takes about five seconds. The bound is checked before the step, so it can pass 0 or 1
	/// by at most one step.
	/// </summary>
	float			m_windVolume = 0.0f;

	AudioChannel	m_channelGarage0;
	AudioChannel	m_channelGarage1;
	/// <summary>
	/// Fade level shared by both garage channels. It always moves in the opposite direction to the
	/// wind fade.
	/// </summary>
	float			m_garageVolume = 0.0f;

	AudioChannel	m_channelMusic;

	bool			m_initialized = false;

	bool			m_enteringCombat = false;

	/// <summary>
	/// Multiplier kept between 1 and 2 by clamping. It scales only the second sine term of each
	/// wind channel's volume.
	/// </summary>
	float m_campVolume = 1.0f;

	///////////////////////////////////////////////////////////////////////////
	/// func:	OnEnable 
	/// desc:	Set the initialized flag to false
	///////////////////////////////////////////////////////////////////////////
	protected void OnEnable()
	{
		m_initialized = false;
	}

	///////////////////////////////////////////////////////////////////////////
	/// func:	FixedUpdate 
	/// desc:	periodic pass
	///////////////////////////////////////////////////////////////////////////
	protected void FixedUpdate()
	{
		// Once initialized, every fixed step runs the audio update.
		if (m_initialized)
			UpdateStormSound();
		else if (SingletonMono<MapConvoy>.Created && SingletonMonoPersistent<AudioController>.Created)
		{
			// Both fades start at zero, so the loops come in gradually.
			m_windVolume = 0.0f;
			m_garageVolume = 0.0f;
			m_initialized = true;
		}
	}

	///////////////////////////////////////////////////////////////////////////
	/// func:	UpdateStormSound 
	/// desc:	update the storm sound
	///////////////////////////////////////////////////////////////////////////
	void UpdateStormSound()
	{
		// After EnteringCombat, nothing is updated or restarted, so the faded channels stay faded.
		if (m_enteringCombat)
			return;

		// The workshop layout fades wind out and garage in. Every other layout does the reverse.
		// At a fixed step of 0.02 s, each step moves a fade by 0.004, which is 250 steps for a
		// full fade.
		if (UIShowHide.CurrentLayout == "workshop")
		{
			if ( m_windVolume > 0.0f)
				m_windVolume -= Time.deltaTime / 5.0f;
			if ( m_garageVolume < 1.0f )
				m_garageVolume += Time.deltaTime / 5.0f;
		}
		else
		{
			if ( m_windVolume < 1.0f )
				m_windVolume += Time.deltaTime / 5.0f;
			if ( m_garageVolume > 0.0f )
				m_garageVolume -= Time.deltaTime / 5.0f;
		}

		// In camp the multiplier grows by 0.5% per step, reaching 2 from 1 in about 139 steps.
		// Elsewhere it shrinks by 0.5% per step, and the clamp stops it at 1.
		if (UIShowHide.CurrentLayout == "camp")
			m_campVolume = Mathf.Clamp(m_campVolume * 1.005f, 1.0f, 2.0f);
		else
			m_campVolume = Mathf.Clamp(m_campVolume * 0.995f, 1.0f, 2.0f);

		// Volume is fade × (|sin(t/10)|·0.2 + |sin(t/4)|·0.1·camp). At full fade this peaks at 0.3
		// with camp 1 and 0.4 with camp 2. A missing channel is started instead, and its volume is
		// set on the next step.
		if(m_channelWind != null && m_channelWind.valid)
			SingletonMonoPersistent<AudioController>.Instance.SetVolume(false, m_channelWind, m_windVolume * (Mathf.Abs(Mathf.Sin(Time.time / 10.0f)) * 0.2f + Mathf.Abs(Mathf.Sin(Time.time / 4.0f)) * 0.1f * m_campVolume));
		else
			m_channelWind = SingletonMonoPersistent<AudioController>.Instance.PlayClipLoop(AudioGroupID.Background, AudioID.MapWind, 1.0f, 0.0f);

		// Heavy wind peaks at 0.05 + 0.05·camp, which is 0.1 to 0.15 at full fade.
		if(m_channelHeavyWind != null && m_channelHeavyWind.valid)
			SingletonMonoPersistent<AudioController>.Instance.SetVolume(false, m_channelHeavyWind, m_windVolume * (Mathf.Abs(Mathf.Sin(Time.time / 7.0f)) * 0.05f + Mathf.Abs(Mathf.Sin(Time.time / 3.0f)) * 0.05f * m_campVolume));
		else
			m_channelHeavyWind = SingletonMonoPersistent<AudioController>.Instance.PlayClipLoop(AudioGroupID.Background, AudioID.MapHeavyWind, 1.0f, 0.0f);

		// The garage volumes ignore the camp multiplier and peak at 0.3 at full fade.
		if(m_channelGarage0 != null && m_channelGarage0.valid)
			SingletonMonoPersistent<AudioController>.Instance.SetVolume(false, m_channelGarage0, m_garageVolume * (Mathf.Abs(Mathf.Sin(Time.time / 8.0f)) * 0.2f + Mathf.Abs(Mathf.Sin(Time.time / 6.0f)) * 0.1f));
		else
			m_channelGarage0 = SingletonMonoPersistent<AudioController>.Instance.PlayClipLoop(AudioGroupID.Background, AudioID.MapGarage0, 1.0f, 0.0f);

		if(m_channelGarage1 != null && m_channelGarage1.valid)
			SingletonMonoPersistent<AudioController>.Instance.SetVolume(false, m_channelGarage1, m_garageVolume * (Mathf.Abs(Mathf.Sin(Time.time / 6.0f)) * 0.2f + Mathf.Abs(Mathf.Sin(Time.time / 5.0f)) * 0.1f));
		else
			m_channelGarage1 = SingletonMonoPersistent<AudioController>.Instance.PlayClipLoop(AudioGroupID.Background, AudioID.MapGarage1, 1.0f, 0.0f);

		// handle map music
		if(SingletonMonoPersistent<AudioController>.Instance.AnyChannelPlaying(AudioGroupID.Jingles) == false)
		{
			// if the music channel is empty and we are not in combat.
			if ( ( m_channelMusic == null || !m_channelMusic.valid || !SingletonMonoPersistent<AudioController>.Instance.IsChannelPlaying(m_channelMusic) ) )
			{
				float chance = ( Time.time < 15.0f ) ? 0.0f : Random.Range(0.0f, 1.0f);

				// Let's play some music once in a while, but not close to the beginning
				if ( chance < 0.001f )
				{
					// The clip ID is found by parsing "Music" plus the clip number as an AudioID
					// name. The counter lives on GameApplication, not on this component.
					m_channelMusic = SingletonMonoPersistent<AudioController>.Instance.PlayClip( AudioGroupID.Music, Utilities.EnumParse<AudioID>("Music" + SingletonMonoPersistent<GameApplication>.Instance.MapMusicClipNum.ToString() ), 1.0f );
					// The counter cycles through 0 to 4, for example 4 becomes 0.
					SingletonMonoPersistent<GameApplication>.Instance.MapMusicClipNum = (SingletonMonoPersistent<GameApplication>.Instance.MapMusicClipNum+1) % 5;
				}
			}
		}
		else if(m_channelMusic != null && m_channelMusic.valid)
		{
			// While any jingle is playing, the current music fades.
			SingletonMonoPersistent<AudioController>.Instance.FadeClip(m_channelMusic, 0.8f);
		}
	}

	///////////////////////////////////////////////////////////////////////////////
	///	func:	EnteringCombat
	///	desc:	fade out map sounds as we enter combat.
	///////////////////////////////////////////////////////////////////////////////
	public void EnteringCombat()
	{
		// Set first so that no later UpdateStormSound can raise the volumes again or restart the
		// channels.
		m_enteringCombat = true;

		// Each channel is faded only if it was started and is still valid.
		if ( m_channelWind != null && m_channelWind.valid )
			SingletonMonoPersistent<AudioController>.Instance.FadeClip( m_channelWind, 0.9f );

		if(m_channelHeavyWind != null && m_channelHeavyWind.valid)
			SingletonMonoPersistent<AudioController>.Instance.FadeClip( m_channelHeavyWind, 0.9f );

		if( m_channelGarage0 != null && m_channelGarage0.valid )
			SingletonMonoPersistent<AudioController>.Instance.FadeClip( m_channelGarage0, 0.9f );

		if(m_channelGarage1 != null && m_channelGarage1.valid)
			SingletonMonoPersistent<AudioController>.Instance.FadeClip( m_channelGarage1, 0.9f );

		if( m_channelMusic != null && m_channelMusic.valid )
			SingletonMonoPersistent<AudioController>.Instance.FadeClip( m_channelMusic, 0.9f );
	}
}
