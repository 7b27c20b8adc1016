/*
 * Plays sound clips on a fixed pool of AudioSource channels split into thirteen groups, each with
 * its own channel count, and gives callers an AudioChannel handle to fade, pause, re-volume or
 * query a sound. Start builds the groups and the clip table, and Init, which must run after it,
 * registers clip paths and starts ChannelHandler. PlayClipFull takes the first free channel of a
 * group and either plays the clip at once, loads it from Resources, or hands it to LoadClipAsync
 * to poll an asset bundle. Every 0.05 s ChannelHandler applies fades, stops faded channels,
 * releases clips that are not preloaded and ducks background audio when many other sounds play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioController : SingletonMonoPersistent<AudioController>
{
    /// <summary>
    /// Floor and per-tick multiplier for background ducking: at 0.985 per 0.05 s tick,
    /// m_backgroundFade falls from 1 to about 0.3 in roughly 80 ticks, about 4 seconds, and climbs
    /// back at the same rate.
    /// </summary>
    const float m_backgroundFadeMin = 0.3f;
    const float m_backgroundFadeRate = 0.985f;

    /// <summary>
    /// Per-group state kept as parallel arrays indexed by channel number; copies of this struct
    /// share the same arrays, so writing an element through a copy changes the stored group.
    /// </summary>
    public struct AudioGroup
    {
        public int              numChannels;
        /// <summary>
        /// Count of playing channels as of the last ChannelHandler tick; PlayClipFull reads it to
        /// refuse a play when the group looks full.
        /// </summary>
        public int              numPlaying;
        /// <summary>
        /// Per-tick volume multiplier: 1 means no fade, while a value below 1 makes ChannelHandler
        /// shrink volume each tick and stop the channel once it falls under 0.05.
        /// </summary>
        public float[]          fadeAmount;
        public AudioSource[]    audioSource;
        public AudioID[]        clipID;
        /// <summary>
        /// True while a channel waits for its clip; such a channel is treated as busy by
        /// PlayClipFull and as playing by IsChannelPlaying.
        /// </summary>
        public bool[]           loading;
        /// <summary>
        /// Current play volume, lowered by fading; requestedVolume is a separate factor that
        /// SetVolume replaces.
        /// </summary>
        public float[]          volume;
        public float[]          requestedVolume;
        /// <summary>
        /// Handle given out for the current sound; ChannelHandler and StopAll mark it invalid and
        /// clear it when they stop the sound.
        /// </summary>
        public AudioChannel[]   audioChannel;
        public AudioGroupID     id;
    }

    /// <summary>
    /// One entry per AudioID: name is the path under the audio folder with its extension, and clip
    /// is the cached AudioClip, kept for preloaded entries and cleared by ChannelHandler for the
    /// others whenever an idle channel last used them.
    /// </summary>
    public struct SoundClip
    {
        public AudioClip clip;
        public bool preloaded;
        public string name;
    };

    private AudioGroup[] m_audioGroups;
    private SoundClip[] m_soundClips;

    /// <summary>
    /// Rebuilt every ChannelHandler tick; the background count covers both the Background and
    /// Engine groups and is subtracted from the total before deciding whether to duck.
    /// </summary>
    private int m_totalPlaying;
    private int m_backgroundPlaying;
    /// <summary>
    /// Multiplier set by FadeAll and applied in GetVolume to every group except Victory.
    /// </summary>
    private float m_globalFade = 1.0f;
    /// <summary>
    /// Current ducking level, moved between about 0.3 and 1 by ChannelHandler; GetVolume applies it
    /// to the Background group only.
    /// </summary>
    private float m_backgroundFade = 1.0f;

    /// <summary>
    /// Defaults used when PlayerPrefs has no saved value; Start overwrites them from the
    /// volume.music and volume.fx keys.
    /// </summary>
    private float m_musicVolume = 0.6f;
    private float m_fxVolume = 0.7f;

    /// <summary>
    /// The setter only stores the value; nothing here writes it to PlayerPrefs, and playing sources
    /// pick it up through GetVolume on the next ChannelHandler tick.
    /// </summary>
    public float MusicVolume
    {
        get{ return m_musicVolume; }
        set{ m_musicVolume = value; }
    }

    public float FXVolume
    {
        get{ return m_fxVolume; }
        set{ m_fxVolume = value; }
    }

    protected void Start()
    {
        if (PlayerPrefs.HasKey("volume.music"))
            m_musicVolume = PlayerPrefs.GetFloat("volume.music");
        if (PlayerPrefs.HasKey("volume.fx"))
            m_fxVolume = PlayerPrefs.GetFloat("volume.fx");

        // Groups are indexed by casting AudioGroupID to int; the loop bounds of 13 and the channel
        // counts below have to cover the same indices.
        m_audioGroups = new AudioGroup[13];

        for (var i = 0; i < 13; i++)
        {
            m_audioGroups[i] = new AudioGroup();
            m_audioGroups[i].numPlaying = 0;
        }

        // The channel count is the hard cap on simultaneous sounds per group; a play request on a
        // full group returns a null handle.
        m_audioGroups[(int)AudioGroupID.Background].numChannels 		= 4;
		m_audioGroups[(int)AudioGroupID.Engine].numChannels 			= 2;
        m_audioGroups[(int)AudioGroupID.Build].numChannels              = 4;
        m_audioGroups[(int)AudioGroupID.Weapon].numChannels 			= 7;
        m_audioGroups[(int)AudioGroupID.Instant].numChannels 			= 1;
        m_audioGroups[(int)AudioGroupID.Debuff].numChannels 			= 2;
        m_audioGroups[(int)AudioGroupID.Hit].numChannels 				= 4;
        m_audioGroups[(int)AudioGroupID.VehicleKill].numChannels 				= 1;
        m_audioGroups[(int)AudioGroupID.Suppresion].numChannels 		= 4;
        m_audioGroups[(int)AudioGroupID.Taunt].numChannels 				= 2;
        m_audioGroups[(int)AudioGroupID.Music].numChannels              = 1;
		m_audioGroups[(int)AudioGroupID.Tutorial].numChannels 			= 2;
        m_audioGroups[(int)AudioGroupID.Victory].numChannels			= 1;

        for (var i = 0; i < 13; i++)
        {
            m_audioGroups[i].id = (AudioGroupID)i;
            // Every per-channel array is sized from numChannels, so the counts above must be set
            // before this loop.
            m_audioGroups[i].audioSource = new AudioSource[m_audioGroups[i].numChannels];
            m_audioGroups[i].clipID = new AudioID[m_audioGroups[i].numChannels];
            m_audioGroups[i].fadeAmount = new float[m_audioGroups[i].numChannels];
            m_audioGroups[i].loading = new bool[m_audioGroups[i].numChannels];
            m_audioGroups[i].volume = new float[m_audioGroups[i].numChannels];
            m_audioGroups[i].requestedVolume = new float[m_audioGroups[i].numChannels];
            m_audioGroups[i].audioChannel = new AudioChannel[m_audioGroups[i].numChannels];

            for (var j = 0; j < m_audioGroups[i].numChannels; j++)
            {
                // Each channel owns its own AudioSource on this GameObject; with playOnAwake off
                // it stays silent until PlayClipFull calls Play.
                m_audioGroups[i].audioSource[j] = gameObject.AddComponent<AudioSource>();
                m_audioGroups[i].audioSource[j].playOnAwake = false;
                // A fadeAmount of 1 marks the channel as not fading, so ChannelHandler skips its
                // decay.
                m_audioGroups[i].fadeAmount[j] = 1;
                m_audioGroups[i].loading[j] = false;
                m_audioGroups[i].volume[j] = 1.0f;
                m_audioGroups[i].requestedVolume[j] = 1.0f;
                m_audioGroups[i].audioChannel[j] = null;
            }
        }

        // One slot per AudioID value; GetAudioClip and PlayClipFull check ids against this length.
        m_soundClips = new SoundClip[74];
    }

    /// <summary>
    /// Need to make sure the name includes the extension..
    /// </summary>
    public void Init()
    {
        // Fills the m_soundClips table allocated in Start, so Start must have run first. Only the
        // entries passed true are loaded now; the rest store just their path and load on first
        // play. Ids that share a file each keep their own cache slot.
        SetSoundClip(AudioID.Click, "Common/click1.wav");
        SetSoundClip(AudioID.ClickInvalid, "Combat/tap-wooden.aif");
        SetSoundClip(AudioID.CollectEnergy, "Combat/score_01.wav");
        SetSoundClip(AudioID.ResultStar, "Combat/arrow_05.wav");
        SetSoundClip(AudioID.CollectResource, "Map/gun_magazine_insert_03.wav");
        SetSoundClip(AudioID.Ambush, "Map/small_explosion_1.wav");
        SetSoundClip(AudioID.Treasure, "Map/MAGIC_SPELL_Attacking_Climbing_Bells_stereo.wav");
        SetSoundClip(AudioID.BuildReady, "Map/Build_ready.mp3");
        SetSoundClip(AudioID.MissionReward, "Map/collect_1.wav");
        SetSoundClip(AudioID.MissileLaunch, "Combat/guided_missile_mod.wav");
        SetSoundClip(AudioID.MG2_0, "Combat/heavy_MG_11.wav");
        SetSoundClip(AudioID.MG2_1, "Combat/heavy_MG_12.wav");
        SetSoundClip(AudioID.LightCannon, "Combat/light_cannon_35mm_1.wav");
        SetSoundClip(AudioID.HeavyCannon, "Combat/heavy_cannon_120mm_2.wav");
        SetSoundClip(AudioID.Grenade, "Combat/grenade_launcher.wav");
        SetSoundClip(AudioID.Laser, "Combat/laser_5.wav");
        SetSoundClip(AudioID.Electrogun, "Combat/electro_gun_4.wav");
        SetSoundClip(AudioID.Flamethrower, "Combat/flamethrower_7.wav");
        SetSoundClip(AudioID.Rocket, "Combat/rocket_launcher_2.wav");
        SetSoundClip(AudioID.RocketInsane, "Combat/rocket_launcher_2.wav");
        SetSoundClip(AudioID.Minigun, "Combat/minigun_2.wav");
        SetSoundClip(AudioID.Artillery, "Combat/mortar_4.wav");
        SetSoundClip(AudioID.HitMissile, "Combat/medium_explosion_3.wav");
        SetSoundClip(AudioID.HitMG, "Combat/vehicle_hit_B_MG_2.wav");
        SetSoundClip(AudioID.HitCannon, "Combat/vehicle_hit_cannon_2.wav");
        SetSoundClip(AudioID.HitArtillery, "Combat/small_explosion_3.wav");
        SetSoundClip(AudioID.HitRocket, "Combat/vehicle_hit_railgun_4_mod.wav");
        SetSoundClip(AudioID.VehicleKill, "Combat/medium_explosion_1.wav");
        SetSoundClip(AudioID.VehicleKill2nd, "Combat/explosion_cartoon_37.wav");
        SetSoundClip(AudioID.FireArtillery, "Combat/cannon_fire_16.wav");
        SetSoundClip(AudioID.EngineSoundSmall,"Combat/small_truck_revving_loop.wav", true);
        SetSoundClip(AudioID.EngineSoundMedium,"Combat/medium_truck_revving.wav", true);
        SetSoundClip(AudioID.EngineSoundBig,"Combat/big_truck_revving_short.wav", true);
        SetSoundClip(AudioID.Heal, "Combat/220173__sfxuser_a__spacey-1up-power-up.wav");
        SetSoundClip(AudioID.MineDrop, "Combat/gun_cocking_02.wav");
        SetSoundClip(AudioID.MineExplosion,"Combat/small_explosion_3.wav");
        SetSoundClip(AudioID.EMP,"Combat/lightsaber_07.wav");
        SetSoundClip(AudioID.PerformanceBoost,"Combat/lightsaber_07.wav");
        SetSoundClip(AudioID.AimedShot,"Combat/gun_cocking_02.wav");
        SetSoundClip(AudioID.Turbo,"Combat/lightsaber_07.wav");
        SetSoundClip(AudioID.HunkerDown,"Combat/lightsaber_07.wav");
        SetSoundClip(AudioID.Ramming,"Combat/gun_cocking_02.wav");
        SetSoundClip(AudioID.RadioSilence,"Combat/lightsaber_07.wav");
        SetSoundClip(AudioID.DroneLaunch,"Combat/fireball_shoot_06.wav");
        SetSoundClip(AudioID.RPGLaunch, "Combat/missile_launch_6.wav");
        SetSoundClip(AudioID.MolotovLaunch, "Combat/missile_launch_8.wav");
        SetSoundClip(AudioID.SMLaunch,"Combat/missile_launch_8.wav");
        SetSoundClip(AudioID.GCLaunch,"Combat/missile_launch_8.wav");
        SetSoundClip(AudioID.TurretDrop,"Combat/gun_cocking_02.wav");
        SetSoundClip(AudioID.ExpDroneDrop,"Combat/gun_cocking_02.wav");
        SetSoundClip(AudioID.AirStrikePlane,"Combat/AIRCRAFT Flyby Turbo Prop 01 Right To Left (stereo).wav");
        SetSoundClip(AudioID.IncreaseX,"Combat/gun_cocking_02.wav");
        SetSoundClip(AudioID.CorpseCollision, "Combat/explosion_cartoon_26.wav");
        SetSoundClip(AudioID.BreakableObjCollision, "Combat/explosion_fire_35.wav");
        SetSoundClip(AudioID.CombatEnd, "Combat/MUSIC EFFECT Orchestral Battle Neutral (stereo).wav");
        SetSoundClip(AudioID.Thunder, "Map/195259__sfxuser_f__thunder.wav");
        SetSoundClip(AudioID.MapWind,            "Map/Wind1.wav");
        SetSoundClip(AudioID.MapHeavyWind,       "Map/HeavyWind1.wav");
        SetSoundClip(AudioID.MapGarage0,         "Map/189817__sfxuser_b__general-atmosphere-of-metal-fabrication-workshop.wav");
        SetSoundClip(AudioID.MapGarage1,         "Map/254440__sfxuser_c__vandusenwoodshopsounds.wav");
        SetSoundClip(AudioID.CombatDistant0,     "Combat/EXPLOSION Long Distant Weak (stereo).wav");
        SetSoundClip(AudioID.CombatDistant1,     "Combat/EXPLOSION Long Distant Weak Muffled (stereo).wav");
        SetSoundClip(AudioID.CombatDistant2,     "Combat/132861__sfxuser_d__distant-explosion.wav");
        SetSoundClip(AudioID.CombatDistant3,     "Combat/175000__sfxuser_e__helicopter-fly-by.wav");
        SetSoundClip(AudioID.Music0,             "Map/icy_fields_music_160205.mp3");
        SetSoundClip(AudioID.Music1,             "Map/icy_fields_music_160205.mp3");
        SetSoundClip(AudioID.Music2,             "Map/icy_fields_music_160205.mp3");
        SetSoundClip(AudioID.Music3,             "Map/icy_fields_music_160205.mp3");
        SetSoundClip(AudioID.Music4,             "Map/icy_fields_music_160205.mp3");
        SetSoundClip(AudioID.Intro,              "Map/Winterstate_theme_rawk_160108_notefix_B.wav");
        SetSoundClip(AudioID.LevelUp,            "Map/Level_up.mp3");
        SetSoundClip(AudioID.MissionWelcome0,    "Map/Honouloulu.mp3");
        SetSoundClip(AudioID.MissionWelcome1,    "Map/Sons_of_guns_hey_ya.mp3");
        SetSoundClip(AudioID.MissionWelcome2,    "Map/My_Hometown_Work_to_do.mp3");

        // Fading, stopping faded channels and background ducking happen only in this coroutine, so
        // none of them work until Init has started it.
        StartCoroutine(ChannelHandler());
    }

    public void Mute(bool mute)
    {
        // AudioListener.pause pauses or resumes playback globally without changing any channel
        // state kept here.
        AudioListener.pause = mute;
    }

    protected void SetSoundClip(AudioID id, string name, bool preloaded = false)
    {
        m_soundClips[(int)id].preloaded = preloaded;
        m_soundClips[(int)id].name = name;

        // try directly from the resources folder first
        if (preloaded)
        {
            // Resources.Load takes a path without extension, so the text after the last dot is
            // cut: "Combat/small_truck_revving_loop.wav" loads
            // "Audio/Combat/small_truck_revving_loop".
            var nameNoExt = name;
            var extension = nameNoExt.LastIndexOf(".");
            if (extension != -1)
                nameNoExt = nameNoExt.Substring(0, extension);

            m_soundClips[(int)id].clip = Resources.Load("Audio/" + nameNoExt) as AudioClip;
            if (m_soundClips[(int)id].clip == null)
            {
                // The asset bundle lookup uses the full name with its extension under
                // "Assets/Audio/", which is why registered names keep their extension.
                m_soundClips[(int)id].clip = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundledAsset("Assets/Audio/" + name, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, AssetBundleManager.AssetType.Normal) as AudioClip;
            }
            // If neither source had the clip the slot stays null, and PlayClipFull asserts again
            // when the id is played.
            DebugUtils.DevAssert(m_soundClips[(int)id].clip != null, "audio clip '" + name + "' not found");
        }
    }

    public AudioClip GetAudioClip(AudioID id)
    {
        // Only the upper bound is checked; ids not yet played, or released by ChannelHandler, give
        // null.
        if (m_soundClips.Length <= (int)id)
            return null;

        return m_soundClips[(int)id].clip;
    }

    protected IEnumerator ChannelHandler()
    {
        while (true)
        {
            // Waits 0.05 s of real time, so the tick rate ignores Time.timeScale; every fade rate
            // in this class is per tick.
            var pauseEndTime = Time.realtimeSinceStartup + 0.05f;
            while (Time.realtimeSinceStartup < pauseEndTime)
                yield return null;

            m_backgroundPlaying = 0;
            m_totalPlaying = 0;

            for (var i = 0; i < m_audioGroups.Length; i++)
            {
                var numPlaying = 0;

                for (var j = 0; j < m_audioGroups[i].numChannels; j++)
                {
                    if (m_audioGroups[i].audioSource[j].isPlaying)
                    {
                        // Fading is exponential: with fadeAmount 0.9 and volume 1, volume is 0.9^n
                        // after n ticks and drops below 0.05 on the 29th tick, about 1.45 s.
                        if (!Mathf.Approximately(m_audioGroups[i].fadeAmount[j], 1.0f))
                            m_audioGroups[i].volume[j] *= m_audioGroups[i].fadeAmount[j];

                        // Volume is pushed to the source on each tick, so changes from FadeAll,
                        // SetVolume, the volume settings or ducking take up to 0.05 s to be heard.
                        m_audioGroups[i].audioSource[j].volume = GetVolume(m_audioGroups[i], j);

                        // A channel that is not fading is never stopped here, however low its
                        // volume.
                        if (!Mathf.Approximately(m_audioGroups[i].fadeAmount[j], 1.0f) && m_audioGroups[i].volume[j] < 0.05f)
                        {
                            m_audioGroups[i].audioSource[j].Stop();

                            // An invalid handle makes later FadeClip, SetVolume and Pause calls
                            // with it do nothing, and makes IsChannelPlaying return false.
                            m_audioGroups[i].audioChannel[j].valid = false;
                            m_audioGroups[i].audioChannel[j] = null;
                            m_audioGroups[i].loading[j] = false;
                        }
                        else
                        {
                            numPlaying++;
                            if (i == (int)AudioGroupID.Background || i == (int)AudioGroupID.Engine)
                                m_backgroundPlaying++;
                        }
                    }
                    else
                    if (!m_soundClips[(int)m_audioGroups[i].clipID[j]].preloaded)
                    {
                        // Clears both the cached clip and the source clip so the next play of this
                        // id loads it again; a channel never used still holds AudioID 0 in clipID,
                        // so slot 0 is what gets checked for it.
                        m_soundClips[(int)m_audioGroups[i].clipID[j]].clip = 
						m_audioGroups[i].audioSource[j].clip = null;
                    }
                }
                m_audioGroups[i].numPlaying = numPlaying;
                m_totalPlaying += numPlaying;
            }

            // Ducking starts when more than 8 channels outside Background and Engine play, for
            // example 9 weapon and hit sounds, using this tick's counts only.
            if (m_totalPlaying - m_backgroundPlaying > 8)
            {
                // The floor is checked before multiplying, so the level can end one step slightly
                // below 0.3.
                if (m_backgroundFade > m_backgroundFadeMin)
                    m_backgroundFade *= m_backgroundFadeRate;
            }
            else if (m_backgroundFade != 1.0f)
            {
                // Dividing by the rate undoes one ducking step per tick, and Mathf.Min stops at
                // exactly 1 so the inequality test ends the recovery.
                m_backgroundFade = Mathf.Min(1.0f, m_backgroundFade / m_backgroundFadeRate);
            }
        }
    }

    /// <summary>
    /// Returns null when the group has no free channel or an index is out of range, so callers must
    /// check the handle before use.
    /// </summary>
    public AudioChannel PlayClip(AudioGroupID group, AudioID id, float volume = 1.0f)
    {
        return PlayClipFull(group, id, volume, false, 0, 1);
    }

    /// <summary>
    /// volume is the starting play volume and requestedVolume the separate factor SetVolume later
    /// replaces; both multiply into the final source volume.
    /// </summary>
    public AudioChannel PlayClipLoop(AudioGroupID group, AudioID id, float volume, float requestedVolume = 1.0f)
    {
        return PlayClipFull(group, id, volume, true, 0, requestedVolume);
    }

    /// <summary>
    /// The delay is passed to PlayDelayed only when the clip is already available; a clip that has
    /// to load first plays as soon as it arrives.
    /// </summary>
    public AudioChannel PlayClipDelayed(AudioGroupID group, AudioID id, float volume, float delay)
    {
        return PlayClipFull(group, id, volume, false, delay, 1);
    }

    protected AudioChannel PlayClipFull(AudioGroupID group, AudioID id, float volume, bool loop, float delay, float requestedVolume)
    {
        AudioChannel channel = null;

        if (((int)group < m_audioGroups.Length) && (int)id < m_soundClips.Length)
        {
            // audioGroup is a struct copy, but its arrays are shared with m_audioGroups, so the
            // element writes below reach the stored group.
            var audioGroup = m_audioGroups[(int)group];
            var clip = m_soundClips[(int)id].clip;
            var preloaded = m_soundClips[(int)id].preloaded;

            // A preloaded id with no clip means SetSoundClip could not load it.
            DebugUtils.DevAssert(!preloaded || clip != null, "must have an AudioClip for preloaded");

            if (audioGroup.numPlaying < audioGroup.numChannels)
            {
                for (var i = 0; i < audioGroup.numChannels; i++)
                {
                    // A channel waiting on a load is not playing yet, so the loading flag keeps it
                    // from being handed out twice.
                    if (!audioGroup.audioSource[i].isPlaying && !audioGroup.loading[i])
                    {
                        channel = new AudioChannel();
                        // The handle keeps a copy of the group; later calls use only its id and
                        // channel to look the live group up again.
                        channel.group = audioGroup;
                        channel.channel = i;
                        channel.valid = true;

                        audioGroup.fadeAmount[i] = 1.0f;
                        audioGroup.volume[i] = volume;
                        audioGroup.requestedVolume[i] = requestedVolume;
                        audioGroup.clipID[i] = id;
                        audioGroup.audioChannel[i] = channel;

                        // Set before Play so the sound starts at its computed level instead of
                        // waiting for the next ChannelHandler tick.
                        audioGroup.audioSource[i].volume = GetVolume(audioGroup, channel.channel);
                        audioGroup.audioSource[i].clip = clip;
                        audioGroup.audioSource[i].loop = loop;

                        // Three paths: a clip already loaded plays now, a clip in Resources loads
                        // and plays now, and anything else waits on LoadClipAsync.
                        if (preloaded || clip != null)
                        {
                            if (delay != 0)
                                audioGroup.audioSource[i].PlayDelayed(delay);
                            else
                                audioGroup.audioSource[i].Play();

                            audioGroup.loading[i] = false;
                        }
                        else
                        {
                            // Marked loading before any load attempt, so the channel stays
                            // reserved even if the clip only arrives later.
                            audioGroup.loading[i] = true;
                            var name = m_soundClips[(int)audioGroup.clipID[channel.channel]].name;
                            var nameNoExt = name;
                            var extension = nameNoExt.LastIndexOf(".");
                            if (extension != -1)
                                nameNoExt = nameNoExt.Substring(0, extension);
                            // Non-preloaded clips are tried in Resources first, with the extension
                            // stripped as in SetSoundClip.
                            var resource = Resources.Load("Audio/" + nameNoExt) as AudioClip;
                            if (resource != null)
                            {
                                audioGroup.audioSource[channel.channel].clip = resource;
                                // Caching the clip lets later plays of this id skip loading until
                                // ChannelHandler releases it.
                                m_soundClips[(int)audioGroup.clipID[channel.channel]].clip = resource;
                                audioGroup.audioSource[channel.channel].volume = GetVolume(audioGroup, channel.channel);
                                audioGroup.audioSource[channel.channel].Play();
                                audioGroup.loading[channel.channel] = false;
                            }
                            else
                            {
                                // Resources had no clip, so the channel stays silent and marked
                                // loading while LoadClipAsync polls the asset bundle.
                                StartCoroutine(LoadClipAsync(channel));
                            }
                        }

                        audioGroup.numPlaying++;
                        break;
                    }
                }
            }
        }

        return channel;
    }
                
    /// <summary>
    /// Polls every 0.05 s of scaled time, so with Time.timeScale at 0 it waits until time runs
    /// again; it ends without playing once the handle is null or invalid.
    /// </summary>
    public IEnumerator LoadClipAsync(AudioChannel audioChannel)
    {
        AudioClip clip = null;

        while (true)
        {
            if ((audioChannel != null) && (audioChannel.valid) && (int)audioChannel.group.id < m_audioGroups.Length)
            {
                var audioGroup = m_audioGroups[(int)audioChannel.group.id];                

                // Uses the Silent asset type, not the Normal type used in SetSoundClip, and
                // retries on each null result with no retry limit.
                clip = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundledAsset("Assets/Audio/" + m_soundClips[(int)audioGroup.clipID[audioChannel.channel]].name, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, AssetBundleManager.AssetType.Silent) as AudioClip;

                if (clip != null)
                    break;
                yield return new WaitForSeconds(0.05f);
            }
            else
                break;
        }

        // The clip is cached in m_soundClips as well as set on the source, and clearing loading
        // lets ChannelHandler count the channel as playing.
        if ((clip != null) && audioChannel.valid)
        {
            var audioGroup = m_audioGroups[(int)audioChannel.group.id];
            audioGroup.audioSource[audioChannel.channel].clip = clip;
            m_soundClips[(int)audioGroup.clipID[audioChannel.channel]].clip = clip;
            audioGroup.audioSource[audioChannel.channel].Play();
            audioGroup.loading[audioChannel.channel] = false;
        }
    }

    /// <summary>
    /// fadeAmount is the per-tick multiplier described on AudioGroup; it is stored only while the
    /// channel is playing, so a channel still loading can't be faded yet.
    /// </summary>
    public void FadeClip(AudioChannel audioChannel, float fadeAmount)
    {
        if ((audioChannel != null) && audioChannel.valid && ((int)audioChannel.group.id < m_audioGroups.Length))
        {
            var audioGroup = m_audioGroups[(int)audioChannel.group.id];
            if ((audioGroup.audioSource[audioChannel.channel] != null) && audioGroup.audioSource[audioChannel.channel].isPlaying)
                audioGroup.fadeAmount[audioChannel.channel] = fadeAmount;
        }
    }

    /// <summary>
    /// Sets the global multiplier at once rather than fading; playing sources hear it on the next
    /// tick, and the Victory group ignores it.
    /// </summary>
    public void FadeAll(float fade)
    {
        m_globalFade = fade;
    }

    /// <summary>
    /// Starts the same per-tick fade on every playing channel; idle and loading channels are left
    /// alone, and each faded channel stops once its volume goes under 0.05.
    /// </summary>
    public void FadeAllPlaying(float fadeAmount)
    {
        for (var i = 0; i < m_audioGroups.Length; i++)
        {
            for (var j = 0; j < m_audioGroups[i].numChannels; j++)
            {
                var audioGroup = m_audioGroups[i];
                if ((audioGroup.audioSource[j] != null) && audioGroup.audioSource[j].isPlaying)
                    audioGroup.fadeAmount[j] = fadeAmount;
            }
        }
    }

    /// <summary>
    /// Same as FadeAllPlaying but for one group; group must index one of the thirteen groups built
    /// in Start.
    /// </summary>
    public void FadeGroup(AudioGroupID group, float fadeAmount)
    {
        for (var i = 0; i < m_audioGroups[(int)group].numChannels; i++)
        {
            var audioGroup = m_audioGroups[(int)group];
            if ((audioGroup.audioSource[i] != null) && audioGroup.audioSource[i].isPlaying)
                audioGroup.fadeAmount[i] = fadeAmount;
        }
    }

    /// <summary>
    /// Acts only on channels playing at the call; each one's handle becomes invalid, as when
    /// ChannelHandler ends a fade.
    /// </summary>
    public void StopAll()
    {
        for (var i = 0; i < m_audioGroups.Length; i++)
        {
            for (var j = 0; j < m_audioGroups[i].numChannels; j++)
            {
                var audioGroup = m_audioGroups[i];
                if ((audioGroup.audioSource[j] != null) && audioGroup.audioSource[j].isPlaying)
                {
                    m_audioGroups[i].audioSource[j].Stop();
                    m_audioGroups[i].audioChannel[j].valid = false;
                    m_audioGroups[i].audioChannel[j] = null;
                    m_audioGroups[i].loading[j] = false;
                }
            }
        }
    }

    /// <summary>
    /// The stored factor already includes the music or FX setting, and GetVolume multiplies by it
    /// again: with FX 0.7 and volume 1, requestedVolume is 0.7 and the source gets 0.49 times the
    /// other factors.
    /// </summary>
    public void SetVolume(bool music, AudioChannel audioChannel, float volume)
    {
        if ((audioChannel != null) && audioChannel.valid && ((int)audioChannel.group.id < m_audioGroups.Length))
        {
            var audioGroup = m_audioGroups[(int)audioChannel.group.id];
            if ((audioGroup.audioSource[audioChannel.channel] != null) && audioGroup.audioSource[audioChannel.channel].isPlaying)
                audioGroup.requestedVolume[audioChannel.channel] = (music ? MusicVolume : FXVolume) * volume;
        }
    }

    /// <summary>
    /// Pause is called only on a playing source and UnPause only on one that is not playing;
    /// AudioSource.isPlaying is false while paused.
    /// </summary>
    public void Pause(AudioChannel audioChannel, bool paused)
    {
        if ((audioChannel != null) && audioChannel.valid && ((int)audioChannel.group.id < m_audioGroups.Length))
        {
            var audioGroup = m_audioGroups[(int)audioChannel.group.id];
            if (audioGroup.audioSource[audioChannel.channel] != null)
            {
                if (paused && audioGroup.audioSource[audioChannel.channel].isPlaying)
                    audioGroup.audioSource[audioChannel.channel].Pause();
                else if (!paused && !audioGroup.audioSource[audioChannel.channel].isPlaying)
                    audioGroup.audioSource[audioChannel.channel].UnPause();
            }
        }
    }


    /// <summary>
    /// A channel still loading counts as playing, so a caller polling this sees no gap between the
    /// play request and the clip starting.
    /// </summary>
    public bool IsChannelPlaying(AudioChannel audioChannel)
    {
        if ((audioChannel != null) && audioChannel.valid && ((int)audioChannel.group.id < m_audioGroups.Length))
        {
            var audioGroup = m_audioGroups[(int)audioChannel.group.id];
            if (audioGroup.audioSource[audioChannel.channel] != null)
                return audioGroup.audioSource[audioChannel.channel].isPlaying || audioGroup.loading[audioChannel.channel];
        }
        return false;
    }

    /// <summary>
    /// Checks AudioSource.isPlaying only, so channels still loading report false here.
    /// </summary>
    public bool AnyChannelPlaying(AudioGroupID groupID)
    {
        if ((int)groupID < m_audioGroups.Length)
        {
            var audioGroup = m_audioGroups[(int)groupID];
            for (var i = 0; i < audioGroup.numChannels; i++)
            {
                if (audioGroup.audioSource[i].isPlaying)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Multiplies five factors: with requestedVolume 1, volume 0.8, global fade 1, ducking 0.5 on a
    /// Background channel and FX 0.7, the result is 0.28.
    /// </summary>
    float GetVolume(AudioGroup audioGroup, int channelIdx)
    {
        var backgroundFade = 1.0f;
        if (audioGroup.id == AudioGroupID.Background)
        {
            backgroundFade = m_backgroundFade;
        }

        // Music and Jingles use the music setting; every other group uses the FX setting.
        var volumeType = (audioGroup.id == AudioGroupID.Music || audioGroup.id == AudioGroupID.Jingles) ? m_musicVolume : m_fxVolume;
        return audioGroup.requestedVolume[channelIdx] * audioGroup.volume[channelIdx] * (audioGroup.id == AudioGroupID.Victory ? 1.0f : m_globalFade) * backgroundFade * volumeType;
    }
}
