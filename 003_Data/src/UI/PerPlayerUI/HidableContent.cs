/*
 * Fades a CanvasGroup in or out over FadeDuration with DOTween, or sets its alpha at once. Every
 * step copies the group's alpha onto the start-colour alpha of a level-up particle system, so the
 * particles fade with it. Each Show or Hide kills the running tween first, so the latest call
 * wins.
 */
using DG.Tweening;
using UnityEngine;

namespace UI.PerPlayerUI
{
  [System.Serializable]
  public class HidableContent
  {
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private ParticleSystem levelUpParticleSystem;
    private const float FadeDuration = 0.16f;

    private Tween _tween;

    public void Show(bool animate = true)
    {
      KillTween();
      if (animate)
      {
        _tween = canvasGroup.DOFade(1, FadeDuration)
          .OnUpdate(UpdateLevelUpAlpha)
          .OnKill(() => { _tween = null; });
      }
      else
      {
        canvasGroup.alpha = 1;
        UpdateLevelUpAlpha();
      }
    }

    public void Hide(bool animate = true)
    {
      KillTween();
      if (animate)
      {
        _tween = canvasGroup.DOFade(0, FadeDuration)
          .OnUpdate(UpdateLevelUpAlpha)
          .OnKill(() => { _tween = null; });
      }
      else
      {
        canvasGroup.alpha = 0;
        UpdateLevelUpAlpha();
      }
    }

    private void UpdateLevelUpAlpha()
    {
      var main = levelUpParticleSystem.main;

      // The alpha goes into startColor, which Unity applies only to particles emitted afterwards.
      Color color = main.startColor.color;
      color.a = canvasGroup.alpha;
      main.startColor = color;
    }
    public void KillTween() => _tween?.Kill();
  }
}
