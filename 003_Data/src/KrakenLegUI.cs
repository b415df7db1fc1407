/*
 * A health bar over a kraken leg. Each late update eases the displayed health toward the leg's
 * actual health and reveals the bar while it changes; a cut hides the bar and empties it.
 */
using UnityEngine;
using UnityEngine.UI;

public class KrakenLegUI : BillboardUI
{
    [Space, SerializeField] private Animator animator;
    [SerializeField] private Image healthBarFill;
    private World.Kraken.KrakenLeg _krakenLeg;
    private float _healthCurrent;
    private float _healthBarDisappearTime;
    private bool _healthBarEnabled = false;

    public void Setup(World.Kraken.KrakenLeg krakenLeg, Player player)
    {
        _krakenLeg = krakenLeg;
        base.Setup(player);
        // A forced hide without animation resets the bar for a reused pooled panel.
        ToggleHealthBar(false, false, true);
    }

    public void OnLateUpdate(float deltaTime)
    {
        if (_healthCurrent != _krakenLeg.HealthCurrent)
        {
            // Closes part of the gap each frame, using the easeOut curve sampled at ten times the
            // frame time; at 60 frames per second the curve is sampled near 0.17.
            SetHealth(Mathf.Lerp(_healthCurrent, _krakenLeg.HealthCurrent, Curves.easeOut.Evaluate(deltaTime * 10.0f)));
            ToggleHealthBar(true);
        }
    }

    public void OnCut()
    {
        ToggleHealthBar(false);
        SetHealth(0.0f);
    }

    public void SetHealth(float amount)
    {
        if (_krakenLeg == null) return;
        // Clamped to the leg's full health; for example, a full health of 100 and an amount of 120
        // give 100 and a fill of 1.
        _healthCurrent = Mathf.Clamp(amount, 0.0f, _krakenLeg.HealthFull);
        healthBarFill.fillAmount = _healthCurrent / _krakenLeg.HealthFull;
    }

    public void ToggleHealthBar(bool enable, bool animate = true, bool force = false)
    {
        if (enable == _healthBarEnabled && !force)
            return;

        _healthBarEnabled = enable;

        // The flag changes even while the object is inactive, but the animator is touched only
        // while it is active. Visible is set even when animate is false.
        if (gameObject.activeInHierarchy)
        {
            if (animate)
                animator.SetTrigger(enable ? AnimHash.Show : AnimHash.Hide);

            animator.SetBool(AnimHash.Visible, enable);
        }
    }
}
