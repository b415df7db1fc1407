/*
 * Closes itself, removes any queued RespawnPopUp entries from the PopUpManager sequence, then runs
 * the callback given to SetUp.
 */
using System;
using VALLALIO.UI.Elements;
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public sealed class ConfirmPopUp : PopUp
{
  [SerializeField] private Image _planetImage;

  private Action _onConfirm;

  public void SetUp(Action onConfirm)
  {
    _onConfirm = onConfirm;
  }

  public void Confirm()
  {
    Close();
    GameUI.I.PopUpManager.RemovePopUpFromSequence(PopUpType.RespawnPopUp);
    _onConfirm.Invoke();
  }
}
