using UnityEngine;

/// <summary>
/// Builds the engine and skid loops when the main camera comes within 500 units and destroys them
/// beyond that. Volume follows speed, fog-of-war visibility, pause and match end.
/// </summary>
[RequireComponent(typeof(CombatVehicle))]
[RequireComponent(typeof(CarPhysics))]
public class CarAudio : MonoBehaviour
{
    private const float FogFadeDuration = 0.5f;

    // The clips being played, assigned in the inspector:
#pragma warning disable 0414
#pragma warning restore 0414
    [SerializeField] private AudioClip highAccelClip;
#pragma warning disable 0414
    [SerializeField] private AudioClip skidClip;
    

    // The pitch bends if the RPM of the car increases sharply. These settings control how much this happens.
    const float LowPitchMin = 2;
    const float LowPitchMax = 4;
    const float HighPitchMultiplier = 0.3f;
    const float MaxRolloffDistance = 500;

    const float DopplerLevel = 1;
    const bool UseDoppler = false;
    const float SkidVolumeMultiplier = 0.28f;

    const EngineAudioOptions engineSoundStyle = EngineAudioOptions.Simple; // Set the default audio options to be two stereo audio sources
    AudioSource lowAccel; // Source for the low acceleration sounds
    AudioSource lowDecel; // Source for the low deceleration sounds
    AudioSource highAccel; // Source for the high acceleration sounds
    AudioSource highDecel; // Source for the high deceleration sounds
    AudioSource skidSource;
    bool m_startedSound = false;

    CarPhysics m_carPhysics;
    CombatVehicle m_vehicle;
    float m_fogFade = 0;
    float m_pitchMultiplier = 1;
    float m_soundFade = 1;
    float m_volume = 1;

    protected void Start()
    {
        m_carPhysics = GetComponent<CarPhysics>();
        m_vehicle = GetComponent<CombatVehicle>();
    }

    protected void StartSound()
    {
        m_pitchMultiplier = MathUtils.LerpTo(500, 3000, m_carPhysics.AccumMass, 1, 0.5f);
        m_volume = MathUtils.LerpTo(500, 3000, m_carPhysics.AccumMass, 0.5f, 1.0f);
        AudioID id = AudioID.EngineSoundSmall;
        // SizeFactor above 70 picks the big engine sound and above 30 the medium one. Exactly 30
        // or 70 falls to the smaller size.
        if (m_vehicle.ConfigVehicle.SizeFactor > 70)
            id = AudioID.EngineSoundBig;
        else if(m_vehicle.ConfigVehicle.SizeFactor > 30)
            id = AudioID.EngineSoundMedium;
        // The clip comes from the AudioController and replaces whatever the inspector assigned to
        // highAccelClip.
        highAccelClip = AudioController.Instance.GetAudioClip(id);
        highAccel = SetUpEngineAudioSource(highAccelClip);
        // skidClip is taken from the inspector. SetUpEngineAudioSource reads clip.length, so it
        // must be assigned.
        skidSource = SetUpEngineAudioSource(skidClip);
        m_startedSound = true;
    }

    public void StopSound()
    {
        // Removes every AudioSource on this GameObject, not only the two created in StartSound.
        // Destroy takes effect at the end of the frame.
        foreach (AudioSource source in GetComponents<AudioSource>())
        {
            Destroy(source);
        }
        m_startedSound = false;
    }

    protected void Update()
    {
        if (!AudioController.Created)
            return;

        // Paused or a default combat state gives 0, which mutes both loops without stopping them.
        float engineActive = (Utilities.Paused || SingletonMono<CombatMain>.Instance.State == default(CombatMain.CombatState))? 0 : 1;

        if (m_vehicle.FOWVisibleFading)
            m_fogFade -= Time.deltaTime * FogFadeDuration;
        else
            m_fogFade += Time.deltaTime * FogFadeDuration;

        m_fogFade = Mathf.Clamp01(m_fogFade);

        // Shrinks per frame, so the fade speed follows the frame rate. After 35 frames the engine
        // and skid are about half as loud (0.98^35 ≈ 0.49).
        if (SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Finished)
            m_soundFade *= 0.98f;

        float distSqr = (Camera.main.transform.position - transform.position).sqrMagnitude;
        // At exactly 500 units neither branch runs, and the current state is kept.
        if (m_startedSound && distSqr > 500 * 500)
        {
            StopSound();
        }

        if (!m_startedSound && distSqr < 500 * 500)
        {
            StartSound();
        }

        if (m_startedSound)
        {
            // RevsFactor 0 gives 2 and 1 gives 4. Being unclamped, values above 1 would pass 4,
            // hence the cap below.
            float p = ULerp(LowPitchMin, LowPitchMax, m_carPhysics.RevsFactor);
            p = Mathf.Min(4, p);

            // adjust the pitches based on the multipliers
            highAccel.pitch = p * m_pitchMultiplier * HighPitchMultiplier;
            highAccel.dopplerLevel = 0;

            // A 0.15 idle floor plus up to 0.7 from speed. At MaxSpeed the base is 0.85 before the
            // other factors.
            highAccel.volume = (0.15f + 0.7f * m_carPhysics.CurrentSpeed / m_carPhysics.MaxSpeed) * m_soundFade * engineActive * m_fogFade *
                m_volume * AudioController.Instance.FXVolume;

            // The skid is either off or at 0.28. Unlike the engine, it ignores fog fade and the
            // mass-based m_volume.
            skidSource.volume = (m_carPhysics.Slip ? 1 : 0) * SkidVolumeMultiplier * m_soundFade * engineActive * AudioController.Instance.FXVolume;
            skidSource.pitch = Mathf.Lerp(0.8f, 1.3f, m_carPhysics.SpeedFactor);
            skidSource.dopplerLevel = 0;

        }
    }

    // sets up and adds new audio source to the gane object
    protected AudioSource SetUpEngineAudioSource(AudioClip clip)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.clip = clip;

        // Starts silent. Update sets the real volume once m_startedSound is true.
        source.volume = 0;
        source.loop = true;

        // start the clip from a random point
        source.time = Random.Range(0f, clip.length);
        source.Play();
        source.minDistance = 5;
        source.maxDistance = MaxRolloffDistance;
        source.dopplerLevel = 0;
        return source;
    }

    // unclamped versions of Lerp and Inverse Lerp, to allow value to exceed the from-to range
    protected float ULerp(float from, float to, float value)
    {
        // Example: from 2, to 4, value 1.5 gives 5.
        return (1.0f - value) * from + value * to;
    }

    protected float UInverseLerp(float from, float to, float value)
    {
        return (value - from) / (to - from);
    }

    public enum EngineAudioOptions
    {
        Simple,                 // Simple stereo audio, one for the engine and one for the skid.
        FourChannel,            // Four channel audio, two for the engine and two for the skid
    }
}
