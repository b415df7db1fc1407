/*
 * Displays a world-space countdown for a pickable, which hides itself on Awake; Initialize stores
 * the total duration and aims the canvas at the main player's camera, ToggleTimer shows or hides
 * it, and UpdateTimer draws remaining time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PickableTimerUI : BillboardUI
{
    [Space]
    [SerializeField] protected GameObject timer;
    [SerializeField] protected Image timerFill;
    [SerializeField] protected TextMeshProUGUI timerText;
    private float _duration;

    public bool TimerEnabled { get; private set; }

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Initialize(float duration)
    {
        _duration = duration;

        canvas.worldCamera = LevelManager.I.CurrentLevel.MainPlayer.CameraController.Camera;

        // Forcing applies the hide even though TimerEnabled already starts false.
        ToggleTimer(false, true);
    }

    public void ToggleTimer(bool enable, bool force = false)
    {
        if (TimerEnabled == enable && !force)
        {
            return;
        }

        TimerEnabled = enable;
        timer.SetActive(enable);
    }

    public void UpdateTimer(float timeRemaining)
    {
        timerText.text = MathExt.FloatToTime(timeRemaining);
        // Fill grows as time runs out, e.g. 3 of 10 seconds left gives 0.7.
        timerFill.fillAmount = 1f - timeRemaining / _duration;
    }
}
