/*
 * Billboard prompt over a mountable that shows a localized "mount" or "dismount" term, prefixed
 * with the input sprite for the right button, and scales that text in or out with a tween.
 */
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using static InputSpriteHandler;

public class MountableUI : BillboardUI
{
    [SerializeField] private Localize localization;

    private Mountable _mountable;
    public override int ExecutionOrder => 2;

    public void Setup(Mountable mountable, Player player)
    {
        _mountable = mountable;

        Setup(player);
        UpdateText();
    }

    public void SetText(bool enable)
    {
        if (enable)
        {
            localization.transform.localScale = Vector3.zero;
            localization.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack);
        }
        else localization.transform.DOScale(0f, 0.5f).SetEase(Ease.InBack);
    }

    public void UpdateText()
    {
        if (Player == null) return;

        Player.User.TryGetTarget(out var inputUser);
        // The term switches on the mountable's Active state, so call UpdateText again whenever
        // that state changes.
        var action = _mountable.Active ? "dismount" : "mount";

        localization.TermPrefix = $"{GetSpriteString(inputUser, "ButtonRight")} ";
        localization.SetTerm(action);
    }
}
