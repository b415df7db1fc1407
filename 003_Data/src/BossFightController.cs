/*
 * Runs one boss fight in a dungeon. It tracks the players in the arena through the boss trigger's
 * shared set, starts the fight once, and ends it when the boss dies or when every tracked player
 * has died. Both endings go through the global OnBossFightEnded event, which BossFightEnded
 * listens to, so BossKilled raises that event instead of calling the handler. Players entering the
 * arena get the arena respawn point and, if enabled, a curse debuff that is removed on death or on
 * victory. Listeners and boss music are set up in Awake and released in OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;

public class BossFightController : MonoBehaviour
{
    [SerializeField] private bool isCurseEnabled;
    
    [SerializeField] private Transform respawnPoint;
    [SerializeField] private Triggers.BossTrigger bossTrigger;
    
    [SerializeField] private UnityEvent onFightStarted;
    [SerializeField] private UnityEvent onFightReset;
    [SerializeField] private UnityEvent onBossKilled;
    [SerializeField] private UnityEvent onFightEnded;

    private bool _bossFightStarted;
    private bool _bossKilled;

    private System.Collections.Generic.HashSet<Player> Players => bossTrigger.PlayersInArena;

    private void Awake()
    {
        EventManager.Events.OnPlayerDeath.AddListener(PlayerKilled);
        EventManager.Events.OnBossFightEnded.AddListener(BossFightEnded);
        
        SoundManager.I.LoadBossFightMusic();
        
        if (bossTrigger != null)
            bossTrigger.OnPlayerEnter += PlayerEnteredArena;
        else
            Debug.LogWarning("BossTrigger is not assigned in BossFightController for this dungeon.");
    }
    
    private void OnDestroy()
    {
        if (SoundManager.I) SoundManager.I.UnloadBossFight();

        EventManager.Events.OnPlayerDeath.RemoveListener(PlayerKilled);
        EventManager.Events.OnBossFightEnded.RemoveListener(BossFightEnded);
        
        if (bossTrigger != null)
            bossTrigger.OnPlayerEnter -= PlayerEnteredArena;
        else
            Debug.LogWarning("BossTrigger is not assigned in BossFightController for this dungeon.");
    }

    public void BossFightStarted()
    {
        // Once the boss is killed the fight cannot start again, and a running fight cannot
        // restart.
        if (_bossKilled || _bossFightStarted) return;

        _bossFightStarted = true;

        SoundManager.I.BossFight(true);

        onFightStarted.Invoke();
        EventManager.Events.OnBossFightStarted.Invoke();
    }

    public void BossKilled()
    {
        _bossKilled = true;
        EventManager.Events.OnBossFightEnded.Invoke(true);
    }
    
    private void PlayerKilled(Player player)
    {
        if (!_bossFightStarted) return;

        player.Effects.RemoveDebuff(Data.PawnDebuffType.Curse);
        // Removing the player from the trigger's shared set is what lets the all-dead check below
        // eventually fire.
        Players.Remove(player);

        // When the last tracked player is gone, the fight counts as lost and is ended with false.
        if (Players.Count == 0)
            EventManager.Events.OnBossFightEnded.Invoke(false);
    }

    private void PlayerEnteredArena(Player player)
    {
        player.Movement.SetSpawnPoint(respawnPoint);
        player.Movement.SetupOriginalRespawnPoint(player.transform.parent, respawnPoint.position, respawnPoint.rotation);
        
        if (!isCurseEnabled) return;
        
        player.Effects.AddDefaultDebuff(Data.PawnDebuffType.Curse);
    }

    private void BossFightEnded(bool bossKilled)
    {
        // End events are ignored when no fight is running, so a second end event does nothing.
        if (!_bossFightStarted) return;
        _bossFightStarted = false;

        if (bossKilled)
        {
            _bossKilled = bossKilled;

            ResetPlayers();

            SoundManager.I.BossDown();
            SoundManager.I.BossFight(false);

            onBossKilled.Invoke();
        }
        else
        {
            // On a loss, tracked players and their curses are left as they are; only the reset
            // event fires.
            onFightReset.Invoke();
        }

        onFightEnded.Invoke();
    }

    private void ResetPlayers()
    {
        if (isCurseEnabled)
        {
            foreach (var player in Players)
            {
                player.Effects.RemoveDebuff(Data.PawnDebuffType.Curse);
            }
        }

        Players.Clear();
    }
}
