/*
 * Plays an addressable cutscene once per save (tracked by key) or whenever forced. Play pauses
 * music start, gameplay UI, pawns and listed objects, then loads the prefab asynchronously; the
 * completion handler spawns it and attaches the player to its holder. Finish, called when the
 * timeline stops or by an event, undoes each step in turn, destroys and unloads the cutscene,
 * records the key and saves. OnUpdate forwards ticks only once the instance exists.
 */
using System;
using Rennotra.ProcessManagement;
using UnityEngine;

public class CutsceneHandler : LevelElement, IUpdate, IExecutableElement
{
		[Space]
		[SerializeField] private string key;
    [SerializeField] private string cutsceneAddress;
    [SerializeField] private Transform spawnPoint;
    [Space]
    [SerializeField] private bool onlyOnce = true;

    [SerializeField] private bool pausePawns = true;
    [Space]
    [SerializeField] private int playerCutsceneType = 1;
    [Space]
    [SerializeField] private GameObject[] disableOnPlay;
    [SerializeField] private GameObject[] enableOnFinish;
    [SerializeField] private AudioClip cutsceneClip;

    /// <summary>
    /// cutscenePlaying spans Play to Finish and blocks re-entry; cutsceneStarted becomes true only
    /// after the asset loads, so OnUpdate never reaches a missing instance.
    /// </summary>
    private bool cutscenePlaying;
    private bool cutsceneStarted;

    private Cutscene cutsceneInstance;

    private bool initialCanvasState;
    private bool initialControlsState;
    /// <summary>
    /// Restored in Finish, so an already paused level stays paused afterwards.
    /// </summary>
    private bool initialPawnPauseState;
    private bool initialCameraState;
    
    /// <summary>
    /// Saved when the player is reparented into the cutscene, so Finish can put the player and skin
    /// back.
    /// </summary>
    private Transform initialPlayerParent;
    private Transform initialPlayerSkinParent;

    public override int ExecutionOrder => 10;

	public override void Initialize(Level level, Action onInitialized = null)
	{
    base.Initialize(level, onInitialized);
    
    // Cutscene audio is preloaded only for a key not yet in the save data.
    if (!SaveManager.I.Game.CutscenesPlayed.Contains(key))
    	LoadAudio();
	}

	public void ForcePlay()
	{
		Play(true);
	}

    public void Play(bool force = false)
    {
	    // With onlyOnce set and the key already saved, only force (ForcePlay) gets past this
	    // check; a cutscene already playing is never restarted, even when forced.
	    if (cutscenePlaying || (onlyOnce && SaveManager.I.Game.CutscenesPlayed.Contains(key) && !force))
		    return;

	    cutscenePlaying = true;
	    
	    SoundManager.I.Music.CanStartMusic = false;
	    
        GameManager.I.StartGame(false);
        
        GameUI.I.CloseCurrentScreen(false);
        
        Level level = LevelManager.I.CurrentLevel;
        
        for (int i = 0; i < disableOnPlay.Length; i++)
        {
            disableOnPlay[i].SetActive(false);
        }
        
        if (pausePawns)
        {
            initialPawnPauseState = level.PawnsPaused;
            level.TogglePawnPause(true);
        }

        // Zero means no player cutscene animation; Finish resets the value to zero.
        if (playerCutsceneType != 0)
            level.MainPlayer.Skin.Animator.SetInteger(AnimHash.CutsceneType, playerCutsceneType);

        // Runs when the asset load completes and uses the level captured above.
        void CompleteHandler(Cutscene cutscenePrefab)
        {
            cutsceneInstance = Instantiate(cutscenePrefab, spawnPoint.position, spawnPoint.rotation, transform);
            // Instantiate takes only position and rotation, so the spawn point's scale is copied
            // separately.
            cutsceneInstance.transform.localScale = spawnPoint.localScale;

            // Hooks Finish to the timeline's stop.
            cutsceneInstance.Play(this);
            
            SoundManager.I.PlayCutscene();

            if (cutsceneInstance.PlayerHolder.Enabled)
            {
                Player player = level.MainPlayer;
                
                // Physics is turned off before the player is attached to the holder.
                player.TogglePhysics(false);
                
                Transform playerTransform = player.transform;
                
                initialPlayerParent = playerTransform.parent;
                playerTransform.SetParent(cutsceneInstance.PlayerHolder.Value);
                playerTransform.localRotation = Quaternion.identity;
                playerTransform.localPosition = Vector3.zero;

                Transform skin = player.Skin.transform;
                
                initialPlayerSkinParent = skin.parent;
                // The skin is reparented on its own, and both are zeroed so they sit exactly on
                // the holder.
                skin.transform.SetParent(cutsceneInstance.PlayerHolder.Value);
                skin.localRotation = Quaternion.identity;
                skin.localPosition = Vector3.zero;
            }

            cutsceneStarted = true;
        }

        AssetManager.LoadAsset(cutsceneAddress, (Action<Cutscene>) CompleteHandler, false);
    }

    private void LoadAudio()
    {
	    if (!cutsceneClip)
		    return;
	    
	    SoundManager.I.LoadCutsceneAudio(cutsceneClip);
    }

    [CalledByEvent]
    public void Finish()
    {
	    // Guards against Finish running twice, for example from the timeline stop and from an
	    // event.
	    if (!cutscenePlaying)
		    return;
	    
	    cutsceneStarted = false;
	    
	    SoundManager.I.OnCutsceneEnd();
	    
	    GameUI.I.OpenScreen(GameScreenType.Gameplay);

        Level level = LevelManager.I.CurrentLevel;

        for (int i = 0; i < enableOnFinish.Length; i++)
        {
	        enableOnFinish[i].SetActive(true);
        }
        
        if (pausePawns)
        {
            level.TogglePawnPause(initialPawnPauseState);
        }
        
        if (playerCutsceneType != 0)
            level.MainPlayer.Skin.Animator.SetInteger(AnimHash.CutsceneType, 0);
        
        if (cutsceneInstance.PlayerHolder.Enabled)
        {
            Player player = level.MainPlayer;
            
            player.TogglePhysics(true);

            player.transform.SetParent(initialPlayerParent);
            
            player.Skin.transform.SetParent(initialPlayerSkinParent);
        }

        Destroy(cutsceneInstance.gameObject);
        
        AssetManager.UnloadAsset(cutsceneAddress);
        
        // Saving here makes onlyOnce hold across sessions.
        SaveManager.I.Game.CutscenesPlayed.Add(key);
        SaveManager.I.Game.Save();

        cutsceneInstance = null;
        // Clearing this last lets Play run again.
        cutscenePlaying = false;
    }

    public void OnUpdate(float deltaTime, bool force)
    {
	    if (cutsceneStarted)
	        cutsceneInstance.OnUpdate();
    }
}
