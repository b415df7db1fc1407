using UnityEngine;

/// <summary>
/// Tracks the menu, gameplay, loading and coop states that other audio parts read through Last.
/// </summary>
public class AudioStateControl : AudioComponent {
    
    public enum Setting
    {
        None,
        PlanetSurface,
        Dungeon,
        Underwater
    }

    public enum AudioStates
    {
        MainMenu,
        Gameplay,
        Pause,
        Inventory,
        Loading,
        CoopScreen,
        Portals
    }

    public Setting WorldSetting{get; private set;}

    public AudioStates Last    {get; private set;}
    
    public bool AudioSystemFocus {get; private set;}
    public bool SinglePlayerMode {get; private set;}    
    public bool BossFight        {get; set;}
    public bool TriggersEnabled  {get; set;}

    
    /// <summary>
    /// Delegated Input and Reaction of Sound Parameters To External Game States
    /// </summary>
    public override void OnFocusChanged(bool focus)
    {
        AudioSystemFocus = focus;
    }



    /// <summary>
    /// Set Audio Listener
    /// </summary>
    public override void OnInitialize(SoundManager manager)
    {
        base.OnInitialize(manager);
        // Initialization assumes single player and the loading state until told otherwise.
        SetSingleplayer(true);
        // Loading sets SkipSelect on the manager, so OnInitialize needs the manager assigned
        // first.
        SetLoading();
    }  

    /// <summary>
    /// Request Change of Underling WorldConfig with skipoption
    /// </summary>
    /// <param name="newSetting"></param>
    public void SetWorld(Setting newSetting)
    {
        // Setting the same world again is a no-op.
        if(WorldSetting == newSetting) { return; }        
        WorldSetting = newSetting;
    }

    /// <summary>
    /// Single or Multiplayer
    /// </summary>
    /// <param name="toggle"></param>
    public void SetSingleplayer(bool toggle)
    {
        SinglePlayerMode = toggle;
    }   



    /// <summary>
    /// Set Input Options to MainMenu Sound Configuration
    /// </summary>
    public void SetMainMenu()
    {        
        Last = AudioStates.MainMenu;

        // Block Triggers At Start
        TriggersEnabled = false;

        // The second argument passed to MusicDynamics differs by state: 1.2 for the menu, 0.6 for
        // gameplay.
        _manager.Music.MusicDynamics(AudioStates.MainMenu, 1.2f);
    }

    /// <summary>
    /// Enable Gameplay Settings After Scene Loading
    /// </summary>
    public void SetGameplay()
    {
        Last = AudioStates.Gameplay;
        _manager.Music.MusicDynamics(AudioStates.Gameplay, 0.6f);
        TriggersEnabled = true;
    }

    /// <summary>
    /// Point Sound Out To Loading State
    /// </summary>
    public void SetLoading()
    {
        Last            = AudioStates.Loading;        
        _manager.SkipSelect = true;
    }

    public void SetCoopScreen()
    {
        // AmbienceControl stops all its updates while Last is CoopScreen.
        Last = AudioStates.CoopScreen;
        _manager.SkipSelect = false;
    }
    public void SetPortalScreen()
    {
        // Unlike the other state setters, this leaves SkipSelect and triggers unchanged.
        Last = AudioStates.Portals;
    }
}
