/*
 * Holds every game-wide event as a public UnityEvent on one of four static groups, so senders and
 * listeners meet through EventManager instead of referencing each other. Each event is built by a
 * property initializer and can be listened to or invoked by any code, but only EventManager can
 * replace it. Initialize swaps the game, debug and UI groups for new instances and fills the
 * per-type refresh arrays, which leaves every listener registered on the old instances behind.
 * GameManager calls it near the start of each scene load, so listeners must register after that
 * call.
 */
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// A concrete, non-generic subclass of UnityEvent&lt;int&gt; marked serializable, so Unity can
/// store it on components and show it in the inspector.
/// </summary>
[System.Serializable]
public class UnityEventInt : UnityEvent<int> { }
/// <summary>
/// Same pattern for an event whose single argument is an AttackType.
/// </summary>
[System.Serializable]
public class UnityEventDeath : UnityEvent<AttackType> { }

/// <summary>
/// Pairs a parameterless action with a float value; the action is created by its initializer, so a
/// fresh instance never has a null action, and the code that reads eventDelay decides how it is
/// applied.
/// </summary>
[System.Serializable]
public class UnityEventDelayed
{
    public float eventDelay;
    public UnityEvent action = new UnityEvent();
}

public static class EventManager
{
    /// <summary>
    /// Property initializers give usable groups even before Initialize runs, and the private
    /// setters mean a whole group can only be swapped from inside EventManager.
    /// </summary>
    public static GameEvents Events { get; private set; } = new GameEvents();
    /// <summary>
    /// Inside EventManager the name Debug resolves to this property rather than UnityEngine.Debug,
    /// so logging from this class would need the full UnityEngine.Debug name.
    /// </summary>
    public static DebugEvents Debug { get; private set; } = new DebugEvents();
    public static UIEvents UI { get; private set; } = new UIEvents();
    /// <summary>
    /// Initialize does not recreate this group, so listeners added to its events stay attached
    /// across calls.
    /// </summary>
    public static AssetEvents Assets { get; private set; } = new AssetEvents();

    /// <summary>
    /// Replaces the groups rather than clearing them, so any object still holding a reference to an
    /// old group invokes or hears only that old instance's listeners; subscribers should read
    /// EventManager.Events again after each call.
    /// </summary>
    public static void Initialize()
    {
        // Both static members on CollectPopUp are set to null, so handlers attached before a scene
        // reload do not stay attached.
        CollectPopUp.onOpen = null;
        CollectPopUp.onClose = null;

        Events = new GameEvents();
        Debug = new DebugEvents();
        UI = new UIEvents();

        // The refresh arrays start with one null slot per enum value; these loops put an empty
        // UnityEvent in each slot. Example: an enum with four values gives four slots, indices 0
        // to 3, all usable only after this runs.
        for (int i = 0; i < Events.RefreshResources.Length; i++)
            Events.RefreshResources[i] = new UnityEvent();
        for (int i = 0; i < Events.RefreshTools.Length; i++)
            Events.RefreshTools[i] = new UnityEvent();
        for (int i = 0; i < Events.RefreshArmors.Length; i++)
            Events.RefreshArmors[i] = new UnityEvent();
    }

    // Accessible in-game events
    [System.Serializable]
    public class GameEvents
    {
        public UnityEvent<float> OnSurfaceRadiusChanged { get; private set; } = new UnityEvent<float>();
        public UnityEvent<float> OnSurfaceGravityChanged { get; private set; } = new UnityEvent<float>();
        public UnityEvent<float> OnSurfaceClippingThresholdChanged { get; private set; } = new UnityEvent<float>();
        public UnityEvent<LevelSurfaceType> OnSurfaceTypeChanged { get; private set; } = new UnityEvent<LevelSurfaceType>();

        public UnityEvent<Player> OnPlayerRespawn { get; private set; } = new UnityEvent<Player>();
        public UnityEvent<bool> OnCameraShakeToggle { get; private set; } = new UnityEvent<bool>();

        public UnityEvent LevelLoaded { get; private set; } = new UnityEvent();
        public UnityEvent QualityChanged { get; private set; } = new UnityEvent();
        public UnityEvent<bool> PostProcessChange { get; private set; } = new UnityEvent<bool>();

        public UnityEvent OnAppPaused { get; private set; } = new UnityEvent();
        public UnityEvent OnAppUnPaused { get; private set; } = new UnityEvent();
        public UnityEvent OnGamePaused { get; private set; } = new UnityEvent();
        public UnityEvent OnGameUnPaused { get; private set; } = new UnityEvent();

        public UnityEvent OnGameSaved { get; private set; } = new UnityEvent();
        public UnityEvent OnStartGameSave { get; private set; } = new UnityEvent();
        public UnityEvent OnGameSaveCompleted { get; private set; } = new UnityEvent();
        public UnityEvent OnConnectionUpdated { get; private set; } = new UnityEvent();

        public UnityEvent StartGameSequenceStarted { get; private set; } = new UnityEvent();
        public UnityEvent StartGameSequenceFinished { get; private set; } = new UnityEvent();

        public UnityEvent ChangeLevelSequenceStarted { get; private set; } = new UnityEvent();
        public UnityEvent ChangeLevelSequenceFinished { get; private set; } = new UnityEvent();

        public UnityEvent GraphicsQualityChanged { get; private set; } = new UnityEvent();

        /// <summary>
        /// Sized from the number of values ResourceType declares; the array exists from
        /// construction, but its slots stay null until EventManager.Initialize fills them.
        /// </summary>
        public UnityEvent[] RefreshResources { get; private set; } = new UnityEvent[System.Enum.GetValues(typeof(ResourceType)).Length];
        public UnityEvent<ResourceType[]> OnActiveResourcesChanged { get; private set; } = new UnityEvent<ResourceType[]>();
        public UnityEvent<bool> OnBuildingInteractionChanged { get; private set; } = new UnityEvent<bool>();

        /// <summary>
        /// Same layout as RefreshResources, one slot per ToolType value.
        /// </summary>
        public UnityEvent[] RefreshTools { get; private set; } = new UnityEvent[System.Enum.GetValues(typeof(ToolType)).Length];
        public UnityEvent<ToolType> OnToolEquipped { get; private set; } = new UnityEvent<ToolType>();
        public UnityEvent OnToolUpgradeNeeded { get; private set; } = new UnityEvent();

        /// <summary>
        /// Same layout again, one slot per ArmorType value, also null until Initialize.
        /// </summary>
        public UnityEvent[] RefreshArmors { get; private set; } = new UnityEvent[System.Enum.GetValues(typeof(ArmorType)).Length];
        public UnityEvent<ArmorType> OnArmorEquipped { get; private set; } = new UnityEvent<ArmorType>();

        public UnityEvent OnSpawnDynamicPortal { get; private set; } = new UnityEvent();

        public UnityEvent TicketCountChanged { get; private set; } = new UnityEvent();
        public UnityEvent<ResourceType> ResourceCountChanged { get; private set; } = new UnityEvent<ResourceType>();
        /// <summary>
        /// Two-argument event: listeners receive a ResourceType and an int, in that order.
        /// </summary>
        public UnityEvent<ResourceType, int> OnResourceGatheredWithAbility { get; private set; } = new UnityEvent<ResourceType, int>();

        public UnityEvent<Player> OnPlayerFishing { get; private set; } = new UnityEvent<Player>();
        public UnityEvent<Player> OnPlayerDeath { get; private set; } = new UnityEvent<Player>();

        public UnityEvent OnBossFightStarted { get; private set; } = new UnityEvent();
        public UnityEvent<bool> OnBossFightEnded { get; private set; } = new UnityEvent<bool>();

        public UnityEvent OnSpecialBossFightStarted { get; private set; } = new UnityEvent();
        public UnityEvent OnSpecialBossFightEnded { get; private set; } = new UnityEvent();

        /// <summary>
        /// Listeners receive the sender's own dictionary instance, so a listener that changes it
        /// changes what the sender and later listeners see.
        /// </summary>
        public UnityEvent<Dictionary<ResourceType, int>> OnConstructionMissingResources { get; private set; } = new UnityEvent<Dictionary<ResourceType, int>>();
        public UnityEvent OnConstructionInteractionExit { get; private set; } = new UnityEvent();

        public UnityEvent<Refinery> OnRefineryInteractionEnter { get; private set; } = new UnityEvent<Refinery>();
        public UnityEvent<Refinery> OnRefineryInteractionExit { get; private set; } = new UnityEvent<Refinery>();

        public UnityEvent OnEnemyKilled { get; private set; } = new UnityEvent();

        public UnityEvent<Pickup> OnPickUpExecuted { get; private set; } = new UnityEvent<Pickup>();

        public UnityEvent<bool> OnPetEquippedChanged { get; private set; } = new UnityEvent<bool>();

        public UnityEvent OnSettingsChanged { get; private set; } = new UnityEvent();

        public UnityEvent<int> OnSplitScreenPresetChange { get; private set; } = new UnityEvent<int>();

        public UnityEvent<Player> OnPlayerDisconnected { get; private set; } = new UnityEvent<Player>();

        public UnityEvent<Player> OnUnavailableLevelMapRequested { get; private set; } = new UnityEvent<Player>();

        public UnityEvent<Player> OnLevelMapOpened { get; private set; } = new UnityEvent<Player>();
        public UnityEvent<Player> OnLevelMapClosed { get; private set; } = new UnityEvent<Player>();

        public UnityEvent<Player> OnUIPlayerOpen { get; private set; } = new UnityEvent<Player>();

        public UnityEvent OnBoosterAdded { get; private set; } = new UnityEvent();
        public UnityEvent OnBoosterRemoved { get; private set; } = new UnityEvent();

        public UnityEvent OnSharkCought { get; private set; } = new UnityEvent();
    }

    [System.Serializable]
    public class UIEvents
    {
        /// <summary>
        /// UI notifications come in open and close pairs and carry no argument, so listeners cannot
        /// tell which popup or screen raised them.
        /// </summary>
        public UnityEvent OnPopUpOpened { get; private set; } = new UnityEvent();
        public UnityEvent OnPopUpClosed { get; private set; } = new UnityEvent();

        public UnityEvent OnInteractivityBlockerOpened { get; private set; } = new UnityEvent();
        public UnityEvent OnInteractivityBlockerClosed { get; private set; } = new UnityEvent();

        public UnityEvent OnOrientationChangedToPortrait { get; private set; } = new UnityEvent();
        public UnityEvent OnOrientationChangedToLandscape { get; private set; } = new UnityEvent();

        public UnityEvent OnQuestScreenOpen { get; private set; } = new UnityEvent();
        public UnityEvent OnQuestScreenClose { get; private set; } = new UnityEvent();
        public UnityEvent OnGrandPrizeRewardClose { get; private set; } = new UnityEvent();

        public UnityEvent OnZonePanelOpened { get; private set; } = new UnityEvent();
        public UnityEvent OnZonePanelClosed { get; private set; } = new UnityEvent();

        public UnityEvent OnCoopScreenOpened { get; private set; } = new UnityEvent();
        public UnityEvent OnCoopScreenClosed { get; private set; } = new UnityEvent();

        public UnityEvent OnMainPlayerDeviceTypeChanged { get; private set; } = new UnityEvent();
    }

    // Debug-only events
    [System.Serializable]
    public class DebugEvents
    {
        /// <summary>
        /// The only debug event; it carries no argument.
        /// </summary>
        public UnityEvent OnWorldUIToggle { get; private set; } = new UnityEvent();
    }

    // Asset-specific events
    [System.Serializable]
    public class AssetEvents
    {
        /// <summary>
        /// Kept on the Assets group, which survives Initialize unlike the other groups.
        /// </summary>
        public UnityEvent OnDependencyDownloadStarted { get; private set; } = new UnityEvent();
    }
}
