/*
 * Billboard UI for a resource that shows a regeneration timer with a countdown label and a fill
 * image. The timer starts hidden and is toggled and updated from outside.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourceUI : BillboardUI
{
    [Space]
    [SerializeField] protected GameObject timer;
    [SerializeField] protected Image timerFill;
    [SerializeField] protected TextMeshProUGUI timerText;

    private Resource _resource;
    public bool TimerEnabled { get; private set; }

    public void Initialize(Resource resource)
    {
        _resource = resource;
        canvas.worldCamera = LevelManager.I.CurrentLevel.MainPlayer.CameraController.Camera;
        
        // Forced so the timer object is hidden on setup whatever TimerEnabled held before.
        ToggleTimer(false, true);
        base.Initialize(resource.Level);
    }

    public void ToggleTimer(bool enable, bool force = false)
    {
        if (TimerEnabled == enable && !force) return;
        
        TimerEnabled = enable;
        timer.SetActive(enable);
    }

    public void UpdateTimer(float timeRemaining)
    {
        timerText.text = timeRemaining.FloatToTime();

        // The fill rises as time runs out; with a duration of 60 and 15 remaining it is 1 - 0.25 =
        // 0.75.
        timerFill.fillAmount = 1f - (float)(timeRemaining / _resource.RegenerationDuration);
    }
}
