/*
 * Base for UI screens that open and close over a CanvasGroup. Opening can switch every level
 * player to the "UI" action map and pause the game or the pop-up sequence; closing can schedule an
 * unload. Open and Close each take one of three paths: instant, a custom Animator driven by its
 * Open bool with a state event callback, or a 0.1-second eased alpha fade run as a process. Opened
 * changes at the start of each call, while Toggling covers only the animated part.
 */
using System.Collections;
using Rennotra.ProcessManagement;
using InputManagement;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(CanvasGroup))]
public class GameScreen : MonoBehaviour
{
    public Player MainPlayer { get; protected set; }
    public readonly UnityEvent OnOpened = new();
    public readonly UnityEvent OnClosed = new();
    
    public const float ToggleDuration = .1f;
    /// <summary>
    /// Seconds after closing before UnloadScreenSequence asks GameUI to unload the screen, unless
    /// it was reopened meanwhile.
    /// </summary>
    private const float UnloadCooldown = 20f;
    
    [SerializeField] private GameScreenType type;

    [Space]
    [SerializeField] private UI.ToggleSequenceType toggleSequence = UI.ToggleSequenceType.Open | UI.ToggleSequenceType.Close;
    [SerializeField] private bool playCustomAnimations;
    [SerializeField] private bool unloadAfterTime;
    [SerializeField] private bool pauseGame;
    [SerializeField] private bool switchToUIControls = true;
    [SerializeField] private bool pausePopUpSequence;

    [Space]
    [SerializeField] protected Animator animator;
    [SerializeField] protected AnimatorEventHandler animatorEventHandler;

    protected GameUI _gameUI;
    protected CanvasGroup _canvasGroup;
    protected ProcessManager processManager;
    private readonly ProcessHandle _toggleProcess = new("GameScreen/Toggle");
    private readonly ProcessHandle _unloadProcess = new("GameScreen/Unload");

    public GameScreenType Type => type;
    public bool UnloadAfterTime => unloadAfterTime;
    public bool PausePopUpSequence => pausePopUpSequence;
    public bool Loaded { get; protected set; }
    public bool Opened { get; private set; }
    public bool Toggling { get; private set; }

    public virtual void Initialize(GameUI gameUI)
    {
        _gameUI = gameUI;
        
        _canvasGroup = GetComponent<CanvasGroup>();
        processManager = AssetManager.I.ProcessManager;
        Load();
    }

    protected virtual void OnDisable()
    {
        // Disabling runs Closed. Because Closed clears its listeners, the explicit Closed calls
        // that follow SetActive(false) in Close find none left, so each listener fires once.
        Closed();

        if (processManager == null)
            return;

        processManager.Kill(_toggleProcess);
    }

    protected virtual void OnDestroy()
    {
        if (processManager == null)
            return;

        processManager.Kill(_unloadProcess);
    }

    public virtual void Open(bool animate = true)
    {
        if (Opened)
            return;

        // MainPlayer is refreshed from the level on every opening.
        MainPlayer = _gameUI.Level.MainPlayer;

        if (switchToUIControls)
        {
            foreach (Player player in LevelManager.I.CurrentLevel.Players)
            {
                if (player.User.TryGetTarget(out InputUser user))
                    user.SetActionMap("UI");
            }
        }

        if (PausePopUpSequence)
            _gameUI.PopUpManager.Pause();

        Opened = true;
        gameObject.SetActive(true);

        // Reopening within the cooldown cancels the pending unload.
        processManager.Kill(_unloadProcess);

        if (!animate || !toggleSequence.HasFlag(UI.ToggleSequenceType.Open))
        {
            _canvasGroup.alpha = 1f;

            if (pauseGame)
                GameManager.I.Pause();
            
            OnOpened?.Invoke();
            return;
        }

        // Update(0) applies the Open bool immediately. ResetEvents drops earlier handlers, so only
        // this opening's callback runs when the "Open" state is reached.
        if (playCustomAnimations)
        {
            Toggling = true;

            animator.SetBool(AnimHash.Open, true);
            animator.Update(0);
            
            animatorEventHandler.ResetEvents();
            animatorEventHandler.AddStateEvent("Open", OnOpen);
            return;
        }

        // The fade handles pausing itself when it ends; OnOpened fires once the process completes.
        processManager.Run(_toggleProcess, ToggleSequence(0f, 1f), OnOpenedInvoke);
        return;

        void OnOpen()
        {
            Toggling = false;

            if (pauseGame)
                GameManager.I.Pause();

            OnOpened?.Invoke();
        }
        
        void OnOpenedInvoke()
        {
            OnOpened?.Invoke();
        }
    }

    public virtual void Close(bool animate = true)
    {
        if (!Opened)
            return;
        
        // The pop-up sequence resumes only if the screen that is now current does not also want it
        // paused.
        if (PausePopUpSequence && !_gameUI.CurrentScreen.PausePopUpSequence)
            _gameUI.PopUpManager.Pause(false);
        
        Opened = false;

        if (unloadAfterTime)
            processManager.Run(_unloadProcess, UnloadScreenSequence());

        // The game is unpaused at once, before any closing animation.
        if (pauseGame)
            GameManager.I.Unpause();

        if (!animate || !toggleSequence.HasFlag(UI.ToggleSequenceType.Close))
        {
            gameObject.SetActive(false);
            Closed();
            return;
        }

        if (playCustomAnimations)
        {
            Toggling = true;

            animator.SetBool(AnimHash.Open, false);
            animator.Update(0);

            animatorEventHandler.ResetEvents();
            animatorEventHandler.AddStateEvent("Close", OnClose);
            return;
        }

        // Fades from the current alpha, so closing during an opening fade continues from where it
        // is rather than jumping.
        processManager.Run(_toggleProcess, ToggleSequence(_canvasGroup.alpha, 0f), Closed);
        return;

        void OnClose()
        {
            Toggling = false;
            gameObject.SetActive(false);
            Closed();
        }
    }

    protected virtual void Closed()
    {
        OnClosed?.Invoke();
        OnClosed.RemoveAllListeners();
    }

    protected virtual void Load()
    {
        Loaded = true;
    }
    
    public void ResetEvents()
    {
        animatorEventHandler.ResetEvents();
    }

    public virtual void OnUpdate() { }

    /// <summary>
    /// t grows by unscaledDeltaTime divided by 0.1, so the fade takes about 0.1 s whatever
    /// Time.timeScale is; at 60 fps each frame adds about 0.167, finishing in about 6 frames. A
    /// target of 0 deactivates the object, and any other target applies pauseGame.
    /// </summary>
    private IEnumerator ToggleSequence(float start, float target)
    {
        float t = 0f;
        Toggling = true;

        while (t < 1f)
        {
            t += Time.unscaledDeltaTime / ToggleDuration;
            _canvasGroup.alpha = Mathf.Lerp(start, target, Curves.easeOut.Evaluate(t));
            yield return null;
        }

        Toggling = false;

        if (target == 0f)
            gameObject.SetActive(false);
        else if (pauseGame)
            GameManager.I.Pause();
    }

    /// <summary>
    /// Waits in scaled time, then unloads only if the screen is still closed.
    /// </summary>
    private IEnumerator UnloadScreenSequence()
    {
        yield return new WaitForSeconds(UnloadCooldown);
        
        if (Opened)
            yield break;
        
        _gameUI.UnloadScreen(Type);
    }
}
