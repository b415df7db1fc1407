/*
 * Routes game events to audio through one persistent Unity component. On Awake the first instance
 * registers itself, destroys any later duplicate, and survives scene loads. It sorts its
 * serialized audio components by concrete type into typed properties and a hash-keyed dictionary,
 * then initializes each of them. Each frame it updates music and ambience, and only in the
 * Gameplay state also updates the registered particle-sound controllers. Most public methods pick
 * a SoundData from the serialized sound collections and hand it to the static Sound helpers, often
 * gated by the current audio state and by timestamp cooldowns kept in private fields or in the
 * shared cooldowns group. Nearly every member dereferences State, Settings, Outputs, Music or
 * Ambience, so Initialize must have run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, but only while it still refers to this instance, so a
    /// destroyed duplicate never clears the live one.
    /// </summary>
    public static SoundManager I;

    [Space]
    [SerializeField] ConstructionSoundSets construction;
    [SerializeField] TileSounds tile;
    [SerializeField] ParticleSounds particleSounds;
    [SerializeField] GameSounds sounds;
    [SerializeField] CombatSounds combat;
    [SerializeField] GladiatorSounds gladiator;
    [SerializeField] ResourceSoundSets resourceSounds;
    [SerializeField] PuzzleSounds puzzleSounds;

    /// <summary>
    /// Shared timestamp slots. ticketThrow is written by both ThrowPickUpObjects and
    /// UIParticleSpawn. gibCollected is written by UIParticleLand, GibCollect and GibCollected. So
    /// one of those calls can hold back another.
    /// </summary>
    public CooldownTimerGroup cooldowns;
    public ShopModuleSounds shopModules;
    public CharacterSounds characterSounds;

    /// <summary>
    /// Only the seven component kinds matched in Initialize are registered; any other entry is
    /// ignored. A second entry of an already-registered kind makes Dictionary.Add throw, which
    /// stops Initialize.
    /// </summary>
    [SerializeField] List<AudioComponent> components = new List<AudioComponent>();
    /// <summary>
    /// Filled through AddParticleSystem and RemoveParticleSystem. It is updated every frame in
    /// co-op gameplay and paused or resumed as a group.
    /// </summary>
    List<ParticleSystemController> particleSystems = new List<ParticleSystemController>();
    /// <summary>
    /// Keyed by AudioHash constants, one entry per registered component kind.
    /// </summary>
    public Dictionary<int, AudioComponent> ActiveComponents = new Dictionary<int, AudioComponent>();

    /// <summary>
    /// Time.time of the last sharks sound; SharksAppear stays silent for 2.4 seconds after it.
    /// </summary>
    float _sharksRetrigger;
    /// <summary>
    /// Next allowed time, shared by CageDoor (0.05 s) and LaserBlock (0.5 s). A laser deflection
    /// therefore also mutes cage doors for half a second.
    /// </summary>
    float _generalPurposeCooldown;
    float _generalTrapsCooldown;
    /// <summary>
    /// Unscaled time of the last button sound that played, so the 0.1 s debounce still works while
    /// the game is paused with timeScale zero.
    /// </summary>
    float _unscaledButtonTime;
    /// <summary>
    /// Next unscaled time at which BreakResource may play again.
    /// </summary>
    float _resourceGatheredCooldown;
    /// <summary>
    /// Set to Time.time plus 0.2 s by each BuildTile call that passes the state check.
    /// </summary>
    float _tileBuildLimiter;
    /// <summary>
    /// Guards boss music loading so LoadBossFightMusic and UnloadBossFight each act only once per
    /// load/unload cycle.
    /// </summary>
    bool _bossFightMusicLoaded;

    public AudioConfiguration Settings { get; private set; }
    public SoundSourcePooler Pool { get; private set; }
    public AudioStateControl State { get; private set; }
    public AudioOutputs Outputs { get; private set; }
    public MusicSystem Music { get; private set; }
    public AmbienceControl Ambience { get; private set; }
    public AbilitySoundCaster AbilityCast { get; private set; }

    public CombatSounds Combat => combat;
    public GladiatorSounds Gladiator => gladiator;

    /// <summary>
    /// Starts true, so the first ButtonClick is silent. That call also clears the flag, and callers
    /// can set it again to swallow the next click.
    /// </summary>
    public bool SkipSelect { get; set; } = true;

    /// <summary>
    /// Music and ambience update in every state. The early return only limits the co-op particle
    /// update to Gameplay.
    /// </summary>
    private void Update()
    {
        Music.OnUpdate();
        Ambience.OnUpdate();
        if (State.Last != AudioStateControl.AudioStates.Gameplay)
            return;

        CoopSoundUpdate();
    }

    void CoopSoundUpdate()
    {
        // In single-player mode the particle sources are 3D and need no per-frame handling, so
        // only co-op walks the list.
        if (State.SinglePlayerMode || CollectionExt.IsNullOrEmpty(particleSystems))
            return;

        foreach (var system in particleSystems)
        {
            system.OnUpdate();
        }
    }

    private void OnDestroy()
    {
        if (I == this)
            I = null;
    }

    private void Awake()
    {
        if (I)
        {
            Destroy(gameObject);
            return;
        }

        I = this;
        Initialize();
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Particle sound data is set up before anything else. The components are sorted first, and
    /// OnInitialize runs in a second pass, so every typed property is already set when any
    /// component receives the manager.
    /// </summary>
    void Initialize()
    {
        particleSounds.DataSetup();
        foreach (var component in components)
        {
            switch (component)
            {
                case AudioConfiguration settings:
                    Settings = settings;
                    ActiveComponents.Add(AudioHash.SETTINGS, component);
                    break;
                case AudioOutputs outputs:
                    Outputs = outputs;
                    ActiveComponents.Add(AudioHash.OUTPUTS, component);
                    break;
                case SoundSourcePooler pool:
                    Pool = pool;
                    ActiveComponents.Add(AudioHash.POOL, component);
                    break;
                case MusicSystem music:
                    Music = music;
                    ActiveComponents.Add(AudioHash.MUSIC, component);
                    break;
                case AudioStateControl state:
                    State = state;
                    ActiveComponents.Add(AudioHash.STATE_CONTROL, component);
                    break;
                case AmbienceControl ambience:
                    Ambience = ambience;
                    ActiveComponents.Add(AudioHash.AMBIENCE, component);
                    break;
                case AbilitySoundCaster abilityCast:
                    AbilityCast = abilityCast;
                    ActiveComponents.Add(AudioHash.ABILITY_CAST, component);
                    break;
            }
        }

        foreach (var pair in ActiveComponents)
        {
            pair.Value.OnInitialize(this);
        }
    }

    public void ToggleListener(bool value)
    {
        Settings.Listener(value);
    }

    /// <summary>
    /// Turns off the manager's listener and hands the player to ambience. The dictionary indexer
    /// throws if no AmbienceControl was registered.
    /// </summary>
    public void ReadyPlayerOne(Player player)
    {
        ToggleListener(false);
        ActiveComponents[AudioHash.AMBIENCE].SetPlayer(player);
    }

    /// <summary>
    /// A missing or destroyed set resets the edge type and world to None. It returns before
    /// SetWorldSound, so the two mixer parameters keep whatever values they had.
    /// </summary>
    public void AmbienceSetValues(LevelAmbienceSet set)
    {
        if (!set)
        {
            tile.SetEdgeType(TileSounds.EdgeSpawnSoundType.None);
            State.SetWorld(AudioStateControl.Setting.None);
            return;
        }

        tile.SetEdgeType(set.EdgeType);
        State.SetWorld(set.Setting);
        SetWorldSound();
    }

    /// <summary>
    /// Dungeon mixes in the ambient return with the underwater filter off. Underwater pulls the
    /// return down and turns the filter on. Every other setting has both off.
    /// </summary>
    void SetWorldSound()
    {
        switch (State.WorldSetting)
        {
            case AudioStateControl.Setting.Dungeon:
                Settings.SetParameter(Sound.AMBIENT_RETURN, Sound.RETURN_MIX);
                Settings.SetParameter(Sound.UNDERWATER_FILTER, Sound.UNDERWATER_OFF);
                break;
            case AudioStateControl.Setting.Underwater:
                Settings.SetParameter(Sound.AMBIENT_RETURN, Sound.FADER_DOWN);
                Settings.SetParameter(Sound.UNDERWATER_FILTER, Sound.UNDERWATER_ON);
                break;
            default:
                Settings.SetParameter(Sound.AMBIENT_RETURN, Sound.FADER_DOWN);
                Settings.SetParameter(Sound.UNDERWATER_FILTER, Sound.UNDERWATER_OFF);
                break;
        }
    }

    /// <summary>
    /// Switching to Gameplay first also enables the co-op particle update in Update. Menu music is
    /// stopped last, after level music and ambience have been started.
    /// </summary>
    public void StartGamePlayback()
    {
        State.SetGameplay();
        Music.StartLevelMusic();
        Ambience.StartPlayback();
        Outputs.MenuMusic.Stop();
    }

    /// <summary>
    /// Does nothing if the state is already MainMenu. Once the state is switched, menu music that
    /// is still playing is left running rather than restarted. intro is the PlayDelayed delay in
    /// seconds.
    /// </summary>
    public void StartMenuPlayback(float intro = 0.15f)
    {
        if (State.Last == AudioStateControl.AudioStates.MainMenu)
            return;

        State.SetMainMenu();
        if (Outputs.MenuMusic.isPlaying)
            return;

        Outputs.MenuMusic.PlayDelayed(intro);
    }

    /// <summary>
    /// Particle sounds and music react in both directions. Opening also plays a sound, sets the
    /// PortalScreen state and stops ambience. Closing returns to Gameplay and resumes ambience.
    /// </summary>
    public void PortalScreen(bool open)
    {
        PauseParticleSounds(open);
        Music.OnPortalScreen(open);
        if (open)
        {
            Sound.PlaySound(shopModules.portalScreenOpen);
            State.SetPortalScreen();
            Outputs.AmbienceStop();
            return;
        }

        State.SetGameplay();
        Outputs.AmbienceResumePlay();
    }

    /// <summary>
    /// Pauses pooled sources, ambience and particle audio together; OnUnpause reverses the same
    /// three.
    /// </summary>
    public void OnPause()
    {
        Pool.PauseAll();
        Outputs.AmbienceStop();
        PauseParticleSounds(true);
    }

    public void OnUnpause()
    {
        Pool.ResumeAll();
        Outputs.AmbienceResumePlay();
        PauseParticleSounds(false);
    }

    /// <summary>
    /// The boss fight is ended before the state becomes Loading, so its sequencer is stopped and
    /// the flag cleared for the next level.
    /// </summary>
    public void OnGameFadeOut()
    {
        BossFight(false);
        State.SetLoading();
        Music.EndMusic(0.6f, 0f);
        Ambience.StopAll();
    }

    /// <summary>
    /// Assigns the clip and preloads its audio data so PlayCutscene can start without a load delay.
    /// A null clip would make the second line throw.
    /// </summary>
    public void LoadCutsceneAudio(AudioClip clip)
    {
        Outputs.Cutscene.clip = clip;
        Outputs.Cutscene.clip.LoadAudioData();
    }

    /// <summary>
    /// Silent when no clip is loaded, including after OnCutsceneEnd has cleared it.
    /// </summary>
    public void PlayCutscene()
    {
        if (!Outputs.Cutscene.clip)
            return;

        Outputs.Cutscene.Play();
    }

    /// <summary>
    /// Clears the clip so a stale cutscene cannot replay. CanStartMusic is set before
    /// StartLevelMusic so the level music call is allowed to start.
    /// </summary>
    public void OnCutsceneEnd()
    {
        Outputs.Cutscene.Stop();
        Outputs.Cutscene.clip = null;
        Music.CanStartMusic = true;
        Music.StartLevelMusic();
    }

    /// <summary>
    /// Enabling stops ambience and music, moves to the menu state with menu music, and turns off
    /// State.TriggersEnabled. Disabling simply restarts gameplay playback.
    /// </summary>
    public void DemoScreen(bool enable = true)
    {
        if (enable)
        {
            Ambience.StopAll();
            Music.EndMusic(0.2f, 1f);
            StartMenuPlayback(0.15f);
            State.TriggersEnabled = false;
            return;
        }

        StartGamePlayback();
    }

    public void PlayerJoin()
    {
        Sound.PlaySound(sounds.playerJoin);
    }

    public void PlayerLeave()
    {
        Sound.PlaySound(sounds.playerLeave);
    }

    /// <summary>
    /// An un-ready confirmation reuses the playerLeave sound.
    /// </summary>
    public void PlayerConfirm(bool ready)
    {
        if (ready)
        {
            Sound.PlaySound(sounds.playerConfirm);
            return;
        }

        Sound.PlaySound(sounds.playerLeave);
    }

    /// <summary>
    /// Both overloads place a clip at a world position; this one also picks a clip index, default
    /// 0.
    /// </summary>
    public void PlayTriggerSound(SoundData sound, Vector3 coords, int index = 0)
    {
        Sound.PlayClip(sound, coords, index);
    }

    public void PlayTriggerSound(SoundData sound, Vector3 coords)
    {
        Sound.PlayClip(sound, coords);
    }

    public void AddParticleSystem(ParticleSystemController getController)
    {
        particleSystems.Add(getController);
    }

    public void RemoveParticleSystem(ParticleSystemController getController)
    {
        particleSystems.Remove(getController);
    }

    /// <summary>
    /// When resuming, each source's output settings are refreshed without changing its clip
    /// (refreshStateOnly is true) before UnPause. This way a switch between single-player and co-op
    /// made during the pause takes effect. The dictionary lookup by SoundType throws if that type
    /// has no entry.
    /// </summary>
    void PauseParticleSounds(bool toggle)
    {
        if (CollectionExt.IsNullOrEmpty(particleSystems))
            return;

        foreach (var system in particleSystems)
        {
            if (toggle)
            {
                system.ParticleAudio.Pause();
            }
            else
            {
                SetPatricleSoundOutput(system.ParticleAudio, particleSounds.particleSoundSet[system.SoundType], true);
                system.ParticleAudio.UnPause();
            }
        }
    }

    /// <summary>
    /// Returns true when the source ends up with a clip, through the implicit Unity bool. If the
    /// type's SoundData is missing, nothing changes and the result reflects whatever clip the
    /// source already had.
    /// </summary>
    public bool SetParticleSound(AudioSource source, ParticleSoundType type, bool refeshStateOnly)
    {
        SetPatricleSoundOutput(source, particleSounds.particleSoundSet[type], refeshStateOnly);
        return source.clip;
    }

    public SoundData GetParticleSound(ParticleSoundType type)
    {
        return particleSounds.particleSoundSet[type];
    }

    /// <summary>
    /// A missing SoundData leaves the source untouched. Unless refreshStateOnly is set, a random
    /// clip is picked first.
    /// </summary>
    void SetPatricleSoundOutput(AudioSource source, SoundData sound, bool refeshStateOnly)
    {
        if (!sound)
            return;

        if (!refeshStateOnly)
            source.clip = sound.RandomClip();

        // Single-player sources are fully 3D and take volume and range from the data, with 10
        // units added: a maxDistance of 30 becomes 40.
        if (State.SinglePlayerMode)
        {
            source.volume = sound.sourceData.volume;
            source.spatialBlend = 1f;
            source.maxDistance = sound.sourceData.maxDistance + 10f;
            return;
        }

        // Co-op sources are flat 2D and their volume is left as is.
        source.spatialBlend = 0f;
    }

    public void RadialMenu(int index)
    {
        Sound.PlaySound(Outputs.Buttons, shopModules.radialMenu, index);
    }

    public void BoosterCardScreen(int index)
    {
        Sound.PlaySound(shopModules.boosterScreen, index);
    }

    public void BoosterCardPop(int index = 0)
    {
        Sound.PlaySound(shopModules.boosterCardPop, index);
    }

    public void LevelDown()
    {
        Sound.PlaySound(shopModules.levelDown);
    }

    public void BoosterCardRemove(int index = 0)
    {
        Sound.PlaySound(shopModules.boosterCardRemove, index);
    }

    public void OpenMainMenu()
    {
        Sound.PlaySound(sounds.mainMenuOpen);
    }

    public void ShutterTransition(bool show = true)
    {
        Sound.PlaySound(sounds.shutter, show ? 0 : 1);
    }

    /// <summary>
    /// Uses the enum value as a clip index when it is in range, otherwise clip 0. For example,
    /// VipClaim (10) with nine clips falls back to 0.
    /// </summary>
    int SelectButtonSound(ButtonType type)
    {
        if ((int)type < sounds.buttons.Clips.Count)
            return (int)type;

        return 0;
    }

    /// <summary>
    /// Suspend clicks and clicks during Loading are ignored, and a pending SkipSelect swallows one
    /// click. After that, a 0.1 s unscaled debounce applies: clicks at 5.00, 5.05 and 5.11 play,
    /// skip and play. Only a click that plays moves the timestamp.
    /// </summary>
    public void ButtonClick(ButtonType type = ButtonType.Default)
    {
        if (type == ButtonType.Suspend || State.Last == AudioStateControl.AudioStates.Loading)
            return;

        if (SkipSelect)
        {
            SkipSelect = false;
            return;
        }

        if (Time.unscaledTime > _unscaledButtonTime + 0.1f)
        {
            Sound.PlaySound(Outputs.Buttons, sounds.buttons, SelectButtonSound(type));
            _unscaledButtonTime = Time.unscaledTime;
        }
    }

    public void ThrowResource(bool throwMax = false)
    {
        Sound.PlaySound(throwMax ? sounds.throwGibsMax : sounds.throwGibs);
    }

    public void ResourceStream()
    {
        Sound.PlaySound(Outputs.ItemStream, sounds.resourceCount);
    }

    public void ConstructionTick()
    {
        Sound.PlaySound(Outputs.ItemStream, sounds.construction);
    }

    public void PanelExpand(bool open = true)
    {
        Sound.PlaySound(open ? sounds.panelExpand : sounds.panelCollapse);
    }

    public void BackpackOpen(bool open = true)
    {
        Sound.PlaySound(open ? sounds.inventoryOpen : sounds.inventoryClose);
    }

    public void BackpackPage(int id)
    {
        Sound.PlaySound(sounds.inventoryPage, id);
    }

    public void PopUpHide()
    {
        Sound.PlaySound(sounds.hide);
    }

    /// <summary>
    /// referenceTime holds the next allowed scaled time, pushed ahead by the slot's own
    /// cooldownTime.
    /// </summary>
    public void ThrowPickUpObjects()
    {
        if (Time.time > cooldowns.ticketThrow.referenceTime)
        {
            Sound.PlaySound(Outputs.ItemStream, sounds.throwTicket);
            cooldowns.ticketThrow.referenceTime = Time.time + cooldowns.ticketThrow.cooldownTime;
        }
    }

    /// <summary>
    /// Uses unscaled time and a fixed 0.07 s gap, and force-plays clip 0 on the PuzzleTech output.
    /// It shares the ticketThrow slot with ThrowPickUpObjects.
    /// </summary>
    public void UIParticleSpawn()
    {
        if (Time.unscaledTime > cooldowns.ticketThrow.referenceTime)
        {
            Sound.ForcePlay(Outputs.PuzzleTech, shopModules.spriteCounter, 0);
            cooldowns.ticketThrow.referenceTime = Time.unscaledTime + 0.07f;
        }
    }

    /// <summary>
    /// Like UIParticleSpawn, but with the landing sprite sound and the gibCollected slot.
    /// </summary>
    public void UIParticleLand()
    {
        if (Time.unscaledTime > cooldowns.gibCollected.referenceTime)
        {
            Sound.ForcePlay(Outputs.PuzzleTech, shopModules.spriteLandCounter, 0);
            cooldowns.gibCollected.referenceTime = Time.unscaledTime + 0.07f;
        }
    }

    /// <summary>
    /// Outside Gameplay nothing plays. Every tile gets the fallback build sound at its position,
    /// and landmarks additionally layer a point-of-interest sound selected by the enum's integer
    /// value.
    /// </summary>
    public void BuildTile(GameObject coords, bool landMark, LandMarkSoundType type)
    {
        if (State.Last != AudioStateControl.AudioStates.Gameplay)
            return;

        Sound.PlaySound(tile.fallbackBuildTile, coords);
        if (!landMark)
        {
            _tileBuildLimiter = Time.time + 0.2f;
            return;
        }

        tile.POILayer((int)type, coords);
        _tileBuildLimiter = Time.time + 0.2f;
    }

    /// <summary>
    /// Maps a construction kind to its sound set. RopeBridge and Harbour reuse the bridge set.
    /// Custom and any unlisted value return null, so callers check for Custom before reading a
    /// member of the result.
    /// </summary>
    SoundDataSet SoundDataSet(ConstructionSoundType soundType)
    {
        SoundDataSet set = null;
        switch (soundType)
        {
            case ConstructionSoundType.Tile:
                set = construction.hexagonTile;
                break;
            case ConstructionSoundType.Rocket:
                set = construction.rocket;
                break;
            case ConstructionSoundType.WoodRefinery:
                set = construction.woodCutter;
                break;
            case ConstructionSoundType.RockRefinery:
                set = construction.stoneCutter;
                break;
            case ConstructionSoundType.AxeRefinery:
                set = construction.axeCrafter;
                break;
            case ConstructionSoundType.PickRefinery:
                set = construction.pickaxeCrafter;
                break;
            case ConstructionSoundType.WeaponRefinery:
                set = construction.weaponCrafter;
                break;
            case ConstructionSoundType.Trader:
                set = construction.trader;
                break;
            case ConstructionSoundType.Excalibur:
                set = construction.excalibur;
                break;
            case ConstructionSoundType.Portal:
                set = construction.portal;
                break;
            case ConstructionSoundType.Bridge:
                set = construction.bridge;
                break;
            case ConstructionSoundType.StoneBridge:
                set = construction.stoneBridge;
                break;
            case ConstructionSoundType.WoolRefinery:
                set = construction.woolRefinery;
                break;
            case ConstructionSoundType.Armorer:
                set = construction.armourCrafter;
                break;
            case ConstructionSoundType.Cage:
                set = construction.cage;
                break;
            case ConstructionSoundType.RopeBridge:
                set = construction.bridge;
                break;
            case ConstructionSoundType.Harbour:
                set = construction.bridge;
                break;
            case ConstructionSoundType.Ship:
                set = construction.ship;
                break;
            case ConstructionSoundType.LightBridge:
                set = construction.lightBridge;
                break;
            case ConstructionSoundType.Custom:
                break;
        }
        return set;
    }

    public void ConstructionSpecial(ConstructionSoundType soundType)
    {
        if (soundType == ConstructionSoundType.Custom)
            return;

        // An unlisted non-Custom value would yield null here and throw on the member access.
        Sound.PlaySound(SoundDataSet(soundType).specialSound);
    }

    /// <summary>
    /// Same lookup as ConstructionSpecial, but plays the alternate special sound.
    /// </summary>
    public void ConstructionSpecialAlt(ConstructionSoundType soundType)
    {
        if (soundType == ConstructionSoundType.Custom)
            return;

        Sound.PlaySound(SoundDataSet(soundType).specialSoundAlt);
    }

    /// <summary>
    /// Besides the Custom check, build sounds are limited to the Gameplay state and placed at
    /// coords.
    /// </summary>
    public void ConstructionBuild(ConstructionSoundType soundType, GameObject coords)
    {
        if (State.Last != AudioStateControl.AudioStates.Gameplay)
            return;

        if (soundType == ConstructionSoundType.Custom)
            return;

        Sound.PlaySound(SoundDataSet(soundType).buildSound, coords);
    }

    public void TrophySound(GameObject coords)
    {
        Sound.PlaySound(puzzleSounds.trophy, coords);
    }

    /// <summary>
    /// No state check here, unlike ConstructionBuild.
    /// </summary>
    public void ConstructionAction(ConstructionSoundType soundType, GameObject coords)
    {
        if (soundType == ConstructionSoundType.Custom)
            return;

        Sound.PlaySound(SoundDataSet(soundType).actionSound, coords);
    }

    public void TraderAction()
    {
        Sound.PlaySound(SoundDataSet(ConstructionSoundType.Trader).actionSound);
    }

    /// <summary>
    /// Reuses the tile fallback build sound with a 0.05 s gap. It shares that cooldown with
    /// LaserBlock.
    /// </summary>
    public void CageDoor(GameObject coords)
    {
        if (Time.time > _generalPurposeCooldown)
        {
            Sound.PlaySound(tile.fallbackBuildTile, coords);
            _generalPurposeCooldown = Time.time + 0.05f;
        }
    }

    public void LightningStrike()
    {
        Sound.PlaySound(sounds.LightningStrike);
    }

    /// <summary>
    /// Measured from the last play time: after a play at 10.0, calls are ignored until 12.4.
    /// </summary>
    public void SharksAppear()
    {
        if (Time.time < _sharksRetrigger + 2.4f)
            return;

        Sound.PlaySound(characterSounds.sharksAppear, 0);
        _sharksRetrigger = Time.time;
    }

    public void WaterSplash()
    {
        Sound.PlaySound(sounds.waterSplash);
    }

    /// <summary>
    /// Gameplay only, with a 0.05 s gap. It plays a clip at the object's current position rather
    /// than following the object.
    /// </summary>
    public void Spikes(GameObject coords)
    {
        if (State.Last != AudioStateControl.AudioStates.Gameplay)
            return;

        if (Time.time > _generalTrapsCooldown)
        {
            Sound.PlayClip(puzzleSounds.floorSpikes, coords.transform.position);
            _generalTrapsCooldown = Time.time + 0.05f;
        }
    }

    /// <summary>
    /// Outside Gameplay, or for any type other than plate, button or lever, nothing plays.
    /// </summary>
    public void TriggerSound(TriggerSoundType soundType, GameObject coords, int id = 0)
    {
        if (State.Last != AudioStateControl.AudioStates.Gameplay)
            return;

        switch (soundType)
        {
            case TriggerSoundType.Plate:
                PlayTrigger(puzzleSounds.pressurePlate, coords, id);
                break;
            case TriggerSoundType.Button:
                PlayTrigger(puzzleSounds.button, coords, id);
                break;
            case TriggerSoundType.Lever:
                PlayTrigger(puzzleSounds.lever, coords, id);
                break;
        }
    }

    /// <summary>
    /// A 0.1 s window shared through puzzleElementTime with PressurePlateDown, so a plate and a
    /// lever fired within 0.1 s give one sound.
    /// </summary>
    void PlayTrigger(SoundData selected, GameObject coords, int id = 0)
    {
        if (Time.time > cooldowns.puzzleElementTime.referenceTime)
        {
            Sound.PlaySound(selected, coords, id);
            cooldowns.puzzleElementTime.referenceTime = Time.time + 0.1f;
        }
    }

    public void PressurePlateDown(GameObject coords, int id = 0)
    {
        if (State.Last != AudioStateControl.AudioStates.Gameplay)
            return;

        if (Time.time > cooldowns.puzzleElementTime.referenceTime)
        {
            Sound.PlaySound(puzzleSounds.pressurePlate, coords, id);
            cooldowns.puzzleElementTime.referenceTime = Time.time + 0.1f;
        }
    }

    /// <summary>
    /// Plays at the manager's own object rather than the laser, with a 0.5 s gap on the shared
    /// general cooldown.
    /// </summary>
    public void LaserBlock()
    {
        if (Time.time > _generalPurposeCooldown)
        {
            Sound.PlaySound(puzzleSounds.laserDeflect, gameObject);
            _generalPurposeCooldown = Time.time + 0.5f;
        }
    }

    public void SpikePitBreak(GameObject coords)
    {
        Sound.PlaySound(puzzleSounds.spikePit, coords);
    }

    /// <summary>
    /// Also positioned on the manager's own object; id picks the clip.
    /// </summary>
    public void TipTheScale(int id = 0)
    {
        Sound.PlaySound(puzzleSounds.tipTheScale, gameObject, id);
    }

    /// <summary>
    /// The launch plays on the client-side output. Landing stops that output and clears its clip
    /// before playing the end sound, so the launch clip cannot resume.
    /// </summary>
    public void PlayerThrower(bool land = false)
    {
        if (!land)
        {
            Sound.PlayClip(Outputs.ClientSide, puzzleSounds.playerThrower);
            return;
        }

        Outputs.ClientSide.Stop();
        Outputs.ClientSide.clip = null;
        Sound.PlaySound(puzzleSounds.playerThrowerEnd);
    }

    /// <summary>
    /// Only Ship and FlyingShip have sounds; any other value passes a null SoundData to PlaySound.
    /// </summary>
    public void ShipDepart(VehicleSoundType soundType, GameObject coords, int id = 0)
    {
        SoundData sound = null;
        switch (soundType)
        {
            case VehicleSoundType.Ship:
                sound = sounds.shipDepart;
                break;
            case VehicleSoundType.FlyingShip:
                sound = sounds.zeppelinDepart;
                break;
        }
        Sound.PlaySound(sound, coords, id);
    }

    public void ShipTurn(GameObject coords)
    {
        Sound.PlaySound(sounds.shipTurn, coords);
    }

    public void RaftGo()
    {
        Sound.PlaySound(Outputs.ClientSide, sounds.raftGo);
    }

    public void RaftStop()
    {
        Sound.PlaySound(Outputs.ClientSide, sounds.raftStop);
    }

    /// <summary>
    /// Resources typed None get the rock sound.
    /// </summary>
    public ResourceSound GetResourceSound(ResourceData data)
    {
        if (data.Type != ResourceType.None)
            return ResourceSound(data.Type);

        return resourceSounds.rock;
    }

    /// <summary>
    /// Groups many resource types onto a handful of shared sound sets. Any type not listed falls
    /// back to rock.
    /// </summary>
    ResourceSound ResourceSound(ResourceType type)
    {
        switch (type)
        {
            case ResourceType.Wood:
            case ResourceType.Plank:
            case ResourceType.Ornament:
            case ResourceType.Apple:
            case ResourceType.Fish:
            case ResourceType.HardWood:
            case ResourceType.HardPlank:
            case ResourceType.Bamboo:
                return resourceSounds.wood;
            case ResourceType.Marble:
            case ResourceType.Opal:
                return resourceSounds.opal;
            case ResourceType.Firework:
                return resourceSounds.fireworks;
            case ResourceType.Rock:
            case ResourceType.Bone:
            case ResourceType.Coal:
            case ResourceType.Limestone:
            case ResourceType.Clay:
            case ResourceType.Gunpowder:
                return resourceSounds.rock;
            case ResourceType.FireCrystal:
            case ResourceType.GradientCrystal:
                return resourceSounds.floatingCrystal;
            case ResourceType.Steel:
            case ResourceType.Uranium:
            case ResourceType.Gear:
            case ResourceType.Copper:
            case ResourceType.CopperIngot:
                return resourceSounds.uranium;
            case ResourceType.Azurite:
            case ResourceType.CorruptedAzurite:
                return resourceSounds.azurite;
            case ResourceType.Sulphur:
            case ResourceType.Lava:
            case ResourceType.SourceCore:
            case ResourceType.Ruby:
            case ResourceType.CorruptedRuby:
            case ResourceType.Tungsten:
                return resourceSounds.sulphur;
            case ResourceType.Amethyst:
            case ResourceType.Diamond:
            case ResourceType.Ghoststone:
            case ResourceType.Silver:
            case ResourceType.Salt:
            case ResourceType.Sandstone:
            case ResourceType.HardRock:
                return resourceSounds.amethyst;
            case ResourceType.Cactus:
            case ResourceType.Gift:
            case ResourceType.Acorn:
            case ResourceType.PuffinTree:
                return resourceSounds.cactus;
            case ResourceType.Wheat:
            case ResourceType.Petal:
            case ResourceType.Fireflies:
                return resourceSounds.wheat;
            case ResourceType.Wool:
                return resourceSounds.cloud;
            case ResourceType.Water:
                return resourceSounds.rainCloud;
            case ResourceType.Mushroom:
            case ResourceType.Meat:
            case ResourceType.AlienShell:
            case ResourceType.Chocolate:
                return resourceSounds.mushroom;
            case ResourceType.Coin:
                return resourceSounds.coin;
            case ResourceType.Plazma:
                return resourceSounds.plazma;
            default:
                return resourceSounds.rock;
        }
    }

    /// <summary>
    /// Only dragonStone and energyCrystal have their own sounds. Every other value, including ids
    /// cast from out-of-range integers, gets the excalibur pickup.
    /// </summary>
    SoundData SpecialPickUpSound(SpecialPickUpSoundType type)
    {
        switch (type)
        {
            case SpecialPickUpSoundType.dragonStone:
                return resourceSounds.dragonStone;
            case SpecialPickUpSoundType.energyCrystal:
                return resourceSounds.energyCrystal;
            default:
                return resourceSounds.excaliburPickUp;
        }
    }

    /// <summary>
    /// Picks the last-break or normal break sound from the resource's assigned sound, with a 0.02 s
    /// unscaled gap shared by all resources.
    /// </summary>
    public void BreakResource(ResourceData data, GameObject coords, bool last = false)
    {
        if (Time.unscaledTime > _resourceGatheredCooldown)
        {
            Sound.PlaySound(last ? data.AssignedSound.lastBreakSound : data.AssignedSound.breakSound, coords);
            _resourceGatheredCooldown = Time.unscaledTime + 0.02f;
        }
    }

    /// <summary>
    /// Stores the last play time and adds 0.05 s when checking. GibCollected, on the same slot,
    /// stores the next allowed time instead.
    /// </summary>
    public void GibCollect()
    {
        if (Time.time > cooldowns.gibCollected.referenceTime + 0.05f)
        {
            Sound.PlaySound(Outputs.Gibs, sounds.collectGib);
            cooldowns.gibCollected.referenceTime = Time.time;
        }
    }

    /// <summary>
    /// Silent while the saved settings mark sound as muted. Otherwise it plays the type's own gib
    /// sound if it has one, else the generic one, on the Gibs output.
    /// </summary>
    void GibCollected(ResourceType type, GameObject coords)
    {
        if (SaveManager.I.Settings.SoundMuted)
            return;

        if (Time.time > cooldowns.gibCollected.referenceTime)
        {
            if (ResourceSound(type).gibSound)
                Sound.PlaySound(Outputs.Gibs, ResourceSound(type).gibSound);
            else
                Sound.PlaySound(Outputs.Gibs, sounds.collectGib);

            cooldowns.gibCollected.referenceTime = Time.time + cooldowns.gibCollected.cooldownTime;
        }
    }

    /// <summary>
    /// Like GibCollected but with stack sounds, its own slot and a fixed 0.02 s gap. There is no
    /// mute check here.
    /// </summary>
    void GibStackCollected(ResourceType type, GameObject coords)
    {
        if (Time.time > cooldowns.gibStackCollected.referenceTime)
        {
            if (ResourceSound(type).gibStackSound)
                Sound.PlaySound(Outputs.Gibs, ResourceSound(type).gibStackSound);
            else
                Sound.PlaySound(Outputs.Gibs, sounds.collectGibStack);

            cooldowns.gibStackCollected.referenceTime = Time.time + 0.02f;
        }
    }

    /// <summary>
    /// Drops of more than three use the stack sound: 4 plays the stack sound, 3 plays the single
    /// one.
    /// </summary>
    public void GibDrop(GameObject coords, ResourceType type, int amount)
    {
        if (amount > 3)
        {
            GibStackCollected(type, coords);
            return;
        }

        GibCollected(type, coords);
    }

    public void GibStack()
    {
        Sound.PlaySound(Outputs.Gibs, sounds.stackGib);
    }

    /// <summary>
    /// Without an object the sound goes to the 2D Gibs output; with one it is placed at that
    /// object.
    /// </summary>
    public void GibStackSingle(GameObject coords = null)
    {
        if (coords == null)
        {
            Sound.PlaySound(Outputs.Gibs, sounds.stackGibSingle);
            return;
        }

        Sound.PlaySound(sounds.stackGibSingle, coords);
    }

    /// <summary>
    /// Basic refineries and any unlisted type get the single gib stack sound. Crafting refineries
    /// reuse their construction special sound, and Trader stays silent.
    /// </summary>
    public void ThrowProduct(RefineryType type)
    {
        switch (type)
        {
            case RefineryType.None:
            case RefineryType.Wood:
            case RefineryType.Rock:
            case RefineryType.Wool:
            case RefineryType.Ruby:
            case RefineryType.Sulphur:
            case RefineryType.Diamond:
            case RefineryType.Marble:
                GibStackSingle(null);
                return;
            case RefineryType.Axe:
                ConstructionSpecial(ConstructionSoundType.AxeRefinery);
                return;
            case RefineryType.Pickaxe:
                ConstructionSpecial(ConstructionSoundType.PickRefinery);
                return;
            case RefineryType.Sword:
                ConstructionSpecial(ConstructionSoundType.WeaponRefinery);
                return;
            case RefineryType.Tailor:
                ConstructionSpecial(ConstructionSoundType.Armorer);
                return;
            case RefineryType.Trader:
                break;
            default:
                GibStackSingle(null);
                break;
        }
    }

    /// <summary>
    /// The int is cast straight to the enum, so unknown ids get the default excalibur pickup sound.
    /// </summary>
    public void PickupSpecial(int id)
    {
        Sound.PlaySound(SpecialPickUpSound((SpecialPickUpSoundType)id));
    }

    public void PlayerLevelUp()
    {
        Sound.PlayClip(particleSounds.playerLevelUp);
    }

    public void SkinSwapSound(bool skinChanged)
    {
        if (!skinChanged)
            return;

        Sound.PlaySound(characterSounds.skinSwapSound);
    }

    /// <summary>
    /// Players get a non-positional swim sound chosen by the world setting; every other pawn gets
    /// the generic swim sound at its position.
    /// </summary>
    public void Swim(Pawn pawn)
    {
        if (pawn.Data.Type == PawnType.Player)
        {
            PlayerSwim();
            return;
        }

        PawnSwim(pawn.gameObject);
    }

    void PlayerSwim()
    {
        Sound.PlaySound(characterSounds.Swim(State.WorldSetting));
    }

    void PawnSwim(GameObject coords)
    {
        Sound.PlaySound(characterSounds.swim, coords);
    }

    /// <summary>
    /// Loads the music of the first sequencer, so Settings needs at least one sequencer; the flag
    /// makes repeat calls no-ops.
    /// </summary>
    public void LoadBossFightMusic()
    {
        if (_bossFightMusicLoaded)
            return;

        _bossFightMusicLoaded = true;
        Settings.musicSequencers[0].LoadSequencerMusic();
    }

    public void UnloadBossFight()
    {
        if (!_bossFightMusicLoaded)
            return;

        _bossFightMusicLoaded = false;
        Settings.musicSequencers[0].UnLoadSequencerMusic();
    }

    public void SoundManagerOnDeath()
    {
        Music.StopSharksRoutine();
    }

    public void BossDown()
    {
        Sound.PlaySound(puzzleSounds.bossDown);
    }

    /// <summary>
    /// Both branches are idempotent through State.BossFight. Entering plays the enter sound and
    /// starts the first sequencer; leaving only stops it.
    /// </summary>
    public void BossFight(bool enabled = true)
    {
        if (enabled)
        {
            if (State.BossFight)
                return;

            Sound.PlaySound(puzzleSounds.bossEnter);
            State.BossFight = true;
            Settings.musicSequencers[0].StartPlayback();
            return;
        }

        if (!State.BossFight)
            return;

        State.BossFight = false;
        Settings.musicSequencers[0].StopPlayback();
    }

    /// <summary>
    /// Values double as clip indices in SelectButtonSound. 9 is unused, so VipClaim needs at least
    /// eleven button clips or it falls back to clip 0.
    /// </summary>
    public enum ButtonType
    {
        Default = 0,
        TapToStart = 1,
        Select = 2,
        Back = 3,
        Settings = 4,
        Suspend = 5,
        Purchase = 6,
        Claim = 7,
        PopUp = 8,
        VipClaim = 10,
    }

    /// <summary>
    /// Custom means no built-in set: every construction method returns early for it.
    /// </summary>
    public enum ConstructionSoundType
    {
        Tile = 0,
        Rocket = 1,
        WoodRefinery = 2,
        RockRefinery = 3,
        AxeRefinery = 4,
        PickRefinery = 5,
        WeaponRefinery = 6,
        Trader = 7,
        Excalibur = 8,
        Portal = 9,
        Bridge = 10,
        StoneBridge = 11,
        WoolRefinery = 12,
        Armorer = 13,
        Cage = 14,
        RopeBridge = 15,
        Harbour = 16,
        Ship = 17,
        LightBridge = 18,
        Custom = 19,
    }

    /// <summary>
    /// Passed to the tile sounds as its integer value by BuildTile.
    /// </summary>
    public enum LandMarkSoundType
    {
        Simple = 0,
        Refinery = 1,
        DungeonEntrance = 2,
        Loot = 3,
    }

    /// <summary>
    /// PickupSpecial receives these as raw integers and casts them.
    /// </summary>
    public enum SpecialPickUpSoundType
    {
        excalibur = 0,
        dragonStone = 1,
        energyCrystal = 2,
    }

    public enum VehicleSoundType
    {
        Ship = 0,
        FlyingShip = 1,
    }
}
