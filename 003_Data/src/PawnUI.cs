/*
 * Drives a pawn's floating health bar. Each OnLateUpdate eases the displayed health toward the
 * pawn's current health and decides whether the bar should be visible. ToggleHealthBar scales the
 * bar in or out through a single process handle on the shared ProcessManager. Setup must run
 * before any update, because it stores the pawn and the manager and force-hides the bar without
 * animation. Death and despawn hide the bar and empty the fill.
 */
using System.Collections;
using Rennotra.ProcessManagement;
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PawnUI : BillboardUI
{
  [Space]
  [SerializeField] private Transform healthBar;
  [SerializeField] private Image healthBarFill;

  [Space]
  [SerializeField] private TextMeshProUGUI levelText;
  [SerializeField] private TextMeshProUGUI bossLevelText;
  [SerializeField] private GameObject levelUI;
  [SerializeField] private Image bossSkull;
  [SerializeField] private Color levelLessColor;
  [SerializeField] private Color levelAverageColor;

  [Space]
  [SerializeField] protected AnimationCurve showCurve;
  [SerializeField] protected AnimationCurve hideCurve;

  public int PawnLevel { get; private set; }
  public bool HealthBarEnabled { get; private set; }

  private Pawn _pawn;

  private float _healthCurrent;
  private readonly ProcessHandle _visibilityProcess = new("PawnUI/Visibility");
  private ProcessManager _processManager;

  public void Setup(Pawn pawn, Player player)
  {
    _processManager = AssetManager.I.ProcessManager;
    _pawn = pawn;

    base.Setup(player);
    ToggleHealthBar(false, false, true);
  }

  protected override void OnDestroy()
  {
    _animationTween?.Kill();
    // When the base reports not Initialized, only the tween is killed and the process manager is
    // not touched.
    if (!Initialized)
      return;

    _processManager.Kill(_visibilityProcess);
    base.OnDestroy();
  }

  public override void OnDisable()
  {
    _animationTween?.Kill();
    if (!Initialized)
      return;

    _processManager.Kill(_visibilityProcess);
    base.OnDisable();
  }

  public void OnLateUpdate(float deltaTime)
  {
    // When the displayed value already matches, only the hide timer matters. The bar hides once
    // HealthBarDisappearDelay has passed since Combat.StartTime, unless no combat has started
    // (StartTime 0) or the pawn regenerates.
    if (_pawn.Health.HealthCurrent == _healthCurrent)
    {
      if (_pawn.Combat.StartTime == 0 || _pawn.Data.HealthRegenerationRate > 0)
        return;

      if (Time.time < _pawn.Combat.StartTime + _pawn.Data.HealthBarDisappearDelay)
        return;

      ToggleHealthBar(false);
      return;
    }

    // The curve is sampled at deltaTime times 10 (about 0.17 at 60 fps), and its value sets the
    // share of the remaining gap closed this frame.
    var lerp = Curves.easeOut.Evaluate(deltaTime * 10);
    SetHealth(Mathf.Lerp(_healthCurrent, _pawn.Health.HealthCurrent, lerp));

    // A regenerating pawn keeps its bar shown while the displayed health is still changing.
    if (_pawn.Data.HealthRegenerationRate > 0)
    {
      ToggleHealthBar(true);
      return;
    }

    if (_pawn.Combat.StartTime == 0)
      return;

    // The bar stays shown only within the delay after combat start; after that it hides even while
    // health is still easing.
    ToggleHealthBar(Time.time < _pawn.Combat.StartTime + _pawn.Data.HealthBarDisappearDelay);
  }

  public void OnDeath(AttackType attackType, Pawn killer)
  {
    ToggleHealthBar(false);
    SetHealth(0);
  }

  public void OnDespawn()
  {
    ToggleHealthBar(false);
    SetHealth(0);
  }

  public void SetHealth(float amount)
  {
    // The value is clamped to 0..HealthFull; for example, with HealthFull 200, an amount of 250
    // gives fill 1 and an amount of 50 gives 0.25.
    _healthCurrent = Mathf.Clamp(amount, 0, _pawn.Health.HealthFull);
    healthBarFill.fillAmount = _healthCurrent / _pawn.Health.HealthFull;
  }

  private void ToggleHealthBar(bool enable, bool animate = true, bool force = false)
  {
    void Enable()
    {
      healthBar.gameObject.SetActive(true);
    }

    void Disable()
    {
      healthBar.gameObject.SetActive(false);
    }

    //If we are debuging in editor and the force hide world UI element is on then dont do anything
    if (DebugPanel.worldUIDisabled)
      return;

    // Repeated requests are ignored unless force is set, which lets Setup hide the bar whatever
    // the stored flag says.
    if (enable == HealthBarEnabled && !force)
      return;

    HealthBarEnabled = enable;
    // On an inactive object the new state is recorded but nothing visual changes.
    if (!gameObject.activeInHierarchy)
      return;

    if (enable)
    {
      Enable();
      if (animate)
      {
        IEnumerator transition = new TransitionLocalScale(healthBar,
                  showCurve, null, CustomTransition.Type.Linear).GetTransition();
        _processManager.Run(_visibilityProcess, transition, null, null);
      }
      else
      {
        _processManager.Kill(_visibilityProcess);
        // Without animation, the scale jumps straight to the value of the show curve's last key.
        var scale = showCurve.keys[showCurve.length - 1].value;
        healthBar.localScale = new Vector3(scale, scale, scale);
      }
      return;
    }

    if (animate)
    {
      IEnumerator transition = new TransitionLocalScale(healthBar,
                hideCurve, null, CustomTransition.Type.Linear).GetTransition();
      // Disable is passed as the callback for the hide transition, so the bar is deactivated after
      // it shrinks.
      _processManager.Run(_visibilityProcess, transition, Disable, null);
    }
    else
    {
      _processManager.Kill(_visibilityProcess);
      Disable();
    }
  }
}
