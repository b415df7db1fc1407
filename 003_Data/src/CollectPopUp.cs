/*
 * Runs a timed reward pop-up. Each Open prepares the preview and starts a 2.5-second real-time
 * timer. When the timer ends, the pop-up either plays its close animation or, if the next queued
 * PopUpManager entry has the same type, hides itself and sets Skip so the sequence moves on. Close
 * and the hide path both go through ReleasePopUp, which releases the preview and clears the timer
 * so a later Open can start a new one. The static onOpen and onClose fire only when Type is
 * CollectPopUp.
 */
using System;
using System.Collections;
using DG.Tweening;
using VALLALIO.UI.Elements;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollectPopUp : PopUp
{
  [Header("Base Data")]
  [SerializeField] private Preview preview;
  [SerializeField] private Animator animator;

  public static Action onClose;
  public static Action onOpen;

  private WaitForSecondsRealtime _waitForSeconds;
  private Coroutine _durationCoroutine;
  private const float Duration = 2.5f;

  public override void Open(bool onTop = false, int orderInLayer = 0)
  {
    //If we are popping another popUp, pop the open one
    if (Opened)
    {
      // Opening again while already shown plays the Pop trigger on the current content instead of
      // closing it first.
      PopReward();
    }

    preview.Setup();

    base.Open(onTop, orderInLayer);

    if (Type is PopUpType.CollectPopUp)
      onOpen?.Invoke();

    _waitForSeconds ??= new WaitForSecondsRealtime(Duration);
    // A timer starts only when none is stored, so reopening mid-countdown keeps the original
    // deadline until ReleasePopUp clears the reference.
    _durationCoroutine ??= StartCoroutine(DurationCoroutine());
  }

  private IEnumerator DurationCoroutine()
  {
    // This is a realtime wait, so the 2.5 seconds pass even when Time.timeScale is 0.
    yield return _waitForSeconds;

    var nextPopUp = GameUI.I.PopUpManager.NextPopUpInSequence();

    if (nextPopUp == null || nextPopUp.PopUpType != Type)
      //Animator will call close
      animator.SetTrigger(AnimHash.Close);
    else
    {
      // Skip ends the manager's WaitForNext wait while this pop-up stays Opened, so the sequence
      // advances to the next same-type entry without a close animation.
      Skip = true;
      ReleasePopUp(true);
    }
  }

  public override void Close()
  {
    ReleasePopUp();
    base.Close();

    if (Type is PopUpType.CollectPopUp)
      onClose?.Invoke();
  }

  public void SetCloseAnimatorTrigger()
  {
    // This stops the timer but leaves the reference set; ReleasePopUp clears it when Close runs.
    if (_durationCoroutine != null)
      StopCoroutine(_durationCoroutine);

    animator.SetTrigger(AnimHash.InstantClose);
  }

  [Serializable]
  private class Stats
  {
    [SerializeField] private GameObject gameObject;
    [SerializeField] private TextMeshProUGUI baseAmount;
    [SerializeField] private TextMeshProUGUI increaseAmount;
    [SerializeField] private Image statIcon;

    public void Enabled(bool enabled)
    {
      // Both children are shown again because the string Setup may have hidden them.
      increaseAmount.gameObject.SetActive(true);
      statIcon.gameObject.SetActive(true);
      gameObject.SetActive(enabled);
    }

    public void Setup(int baseAmountValue, int increaseAmountValue, Sprite icon)
    {
      baseAmount.text = baseAmountValue.FormatNumber(RoundingType.Down) ?? "";

      increaseAmount.text = "+" + increaseAmountValue.FormatNumber(RoundingType.Down);
      statIcon.sprite = icon;
    }

    public void Setup(string baseAmountText, Color textColor, string increaseAmountText = null, Sprite icon = null)
    {
      baseAmount.text = baseAmountText;
      baseAmount.color = textColor;

      // A missing sprite hides the icon; Enabled turns it back on later.
      if (!icon)
        statIcon.gameObject.SetActive(false);

      if (increaseAmountText.IsNullOrWhitespace())
        increaseAmount.gameObject.SetActive(false);
      else
      {
        increaseAmount.text = "+" + increaseAmountText;
      }

      statIcon.sprite = icon;
    }
  }

  private void PopReward()
  {
    animator.SetTrigger(AnimHash.Pop);
  }

  /// <summary>
  /// Only the timer path passes hide as true, adding the Hide trigger before the preview is
  /// released.
  /// </summary>
  private void ReleasePopUp(bool hide = false)
  {
    if (hide)
      animator.SetTrigger(AnimHash.Hide);

    preview.Release();

    if (_durationCoroutine != null)
    {
      StopCoroutine(_durationCoroutine);
      _durationCoroutine = null;
    }
  }
}
