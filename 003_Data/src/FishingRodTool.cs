/*
 * Animates a pooled fishing rod's hook and line. ThrowAnimation flies the hook on a curved arc to
 * a target, then fades the line in and redraws it each LateUpdate. For a player owner, Initialize
 * subscribes to the fishing minigame screen: a win or fail resets the hook and fades the line out,
 * and closing the screen resets the hook. Throw and fade coroutines run under named handles on a
 * shared ProcessManager and are killed on pause, on return to the pool and on destroy.
 */
using System;
using System.Collections;
using Data.Repositories.FishRepository.Entities;
using DG.Tweening;
using Rennotra.ProcessManagement;
using UnityEngine;

public class FishingRodTool : Tool, IPoolable
{
    [Header("Animation")] 
    [SerializeField] private float centerOffset = 1f;
    [SerializeField] private float throwAnimationSpeed = 1f;
    [SerializeField] private float gradientSpeed = 1f;

    [Header("Gradients")] 
    [SerializeField] private Gradient baseGradient;
    [SerializeField] private Gradient hiddenGradient;
    
    [SerializeField] private LineRenderer lineRenderer;
    
    [SerializeField] private Transform pivot;
    [SerializeField] private Transform hookStartPosition;

    [SerializeField] private Transform hookTransform;
    [SerializeField] private AnimationCurve throwAnimationCurve;

    /// <summary>
    /// Set once the throw lands; from then on LateUpdate draws the line.
    /// </summary>
    private bool _follow = false;

    public event Action LineThrown;

    /// <summary>
    /// The fade-in and fade-out routines both run under this handle.
    /// </summary>
    private readonly ProcessHandle _reelProcess = new("FishingRod/Reel");
    private readonly ProcessHandle _throwProcess = new("FishingRod/Throw");

    private Rennotra.ProcessManagement.ProcessManager _processManager;

    private UI.PerPlayerUI.FishingMinigame.FishingScreen _fishingScreen;

    private void OnDestroy()
    {
    	if (_fishingScreen)
    	{
    		_fishingScreen.OnMinigameWinEvent -= ReelInAnimation;
    		_fishingScreen.OnMinigameFailEvent -= ReelInAnimation;
			_fishingScreen.OnClosed.RemoveListener(ResetHook);
    	}
    	
    	EventManager.Events.OnGamePaused.RemoveListener(OnGamePause);
        
    	// The hook leaves the rod's hierarchy during a throw, so it is put back under End.
    	hookTransform.SetParent(End);

    	_processManager.Kill(_reelProcess);
    	_processManager.Kill(_throwProcess);
    }

	public override void OnReturn()
	{
		base.OnReturn();
		
		if (_fishingScreen)
		{
			_fishingScreen.OnMinigameWinEvent -= ReelInAnimation;
			_fishingScreen.OnMinigameFailEvent -= ReelInAnimation;
			_fishingScreen.OnClosed.RemoveListener(ResetHook);
		}
		
		EventManager.Events.OnGamePaused.RemoveListener(OnGamePause);
        
		hookTransform.SetParent(End);

		// Only player owners get a process manager in Initialize.
		if (_processManager != null)
		{
			_processManager.Kill(_reelProcess);
			_processManager.Kill(_throwProcess);
		}
	}

	private void OnGamePause()
	{
		_processManager.Kill(_reelProcess);
		_processManager.Kill(_throwProcess);
	}

	public override void Initialize(Pawn pawn, ToolData data, Tool toolPrefab)
    {
        base.Initialize(pawn, data, toolPrefab);
        
        // The rod starts with its pivot scaled to zero and a hidden line gradient.
        pivot.localScale = Vector3.zero;

        lineRenderer.colorGradient = hiddenGradient;

        Player player = pawn as Player;
        // Other pawns keep these hidden visuals but get no screen subscriptions or process
        // manager.
        if (player == null)
            return;

		_processManager = AssetManager.I.ProcessManager;

        _fishingScreen = player.PlayerCanvas.Screens.FishingScreen;
        
        _fishingScreen.OnMinigameWinEvent += ReelInAnimation;
        _fishingScreen.OnMinigameFailEvent += ReelInAnimation;
        _fishingScreen.OnClosed.AddListener(ResetHook);

        EventManager.Events.OnGamePaused.AddListener(OnGamePause);
    }

    public void DisableLineRenderer()
    {
    	lineRenderer.enabled = false;
    }

    public void ThrowAnimation(Transform endPosition)
    {
        lineRenderer.enabled = false;
        
        hookTransform.DOScale(Vector3.one, 0.1f).SetEase(Ease.InOutQuad);
        
        // For example, a start at (0,1,0), an end at (4,1,0) and centerOffset 1 give the control
        // point (2,2,0).
        Vector3 center = MathExt.AveragePosition(hookStartPosition, endPosition);
        center.y += centerOffset;
        
		hookTransform.SetParent(null);
        
        Quaternion startRotation = hookTransform.rotation;

        IEnumerator ThrowRoutine()
        {
            float t = 0f;
            while (t < 1f)
            {
                // At throwAnimationSpeed 2 the throw takes about half a second; t may pass 1 on
                // the last frame.
                t += Time.deltaTime * throwAnimationSpeed;
				hookTransform.position = MathExt.LerpBezier(hookStartPosition.position, endPosition.position, center, throwAnimationCurve.Evaluate(t));
				// Rotation follows raw t, not the curve, and Quaternion.Lerp clamps t to 1.
				hookTransform.rotation = Quaternion.Lerp(startRotation, endPosition.rotation, t);
                yield return null;
            }
            
            OnLineThrown();
        }
        
        _processManager.Run(_throwProcess, ThrowRoutine());
    }

    private void ReelInAnimation()
    {
        // The reel-in logic ignores the fish entity, so null is passed.
        ReelInAnimation(null);
    }

    private void ReelInAnimation(IFishingEntity fishingEntity)
    {
        // The hook snaps back to End and shrinks before the line fades out.
        ResetHook();

        IEnumerator FadeOutLine()
        {
            float t = 0;
            while (t < 1f)
            {
                t += Time.deltaTime * gradientSpeed;
                lineRenderer.colorGradient = Util.Gradient.Lerp(baseGradient, hiddenGradient, t);
                yield return null;
            }
        }
        
        _processManager.Run(_reelProcess, FadeOutLine());
    }

    private void ResetHook()
    {
        hookTransform.SetParent(End);
        hookTransform.DOScale(Vector3.zero, 0.1f).SetEase(Ease.InOutQuad);
    }

    private void UpdateLineRenderer()
    {
        // Point 0 is the rod tip and point 1 the hook.
        lineRenderer.SetPosition(0, End.position);
        lineRenderer.SetPosition(1, hookTransform.position);
    }

    private void OnLineThrown()
    {
        LineThrown();
        lineRenderer.enabled = true;

        IEnumerator FadeInLine()
        {
            float t = 0;
            while (t < 1f)
            {
                t += Time.deltaTime * gradientSpeed;
                lineRenderer.colorGradient = Util.Gradient.Lerp(hiddenGradient, baseGradient, t);
                yield return null;
            }
        }

        _processManager.Run(_reelProcess, FadeInLine());

        _follow = true;
	}

	private void LateUpdate()
	{
        // Drawing also depends on the base tool's _active flag.
        if (_follow && _active)
	        UpdateLineRenderer();
	}
}
