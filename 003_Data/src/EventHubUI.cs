/*
 * Controls the open button of an event hub. Initialize binds the canvas to the main player's
 * camera and forces the button hidden, and ToggleButtons shows or hides it through its animator,
 * skipping repeated states unless forced.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class EventHubUI : MonoBehaviour
{
    [Space, SerializeField] private Canvas canvas;
    [Header("Open Button")] [SerializeField] private GameObject openButton;
    [SerializeField] private Animator openButtonAnimator;
    private bool buttonsEnabled = false;

    public void Initialize()
    {
        canvas.worldCamera = LevelManager.I.CurrentLevel.MainPlayer.CameraController.Camera;
        ToggleButtons(false, true);
    }

    public void OpenButton()
    {

    }

    public void ToggleButtons(bool enable, bool force = false)
    {
        if (buttonsEnabled == enable && !force) return;
        buttonsEnabled = enable;

        // The animator is driven only while the button is active in the hierarchy. A trigger fires
        // only when the Visible flag differs, so Show or Hide is not sent twice in a row.
        if (openButton && openButton.activeInHierarchy)
        {
            if (openButtonAnimator.GetBool(AnimHash.Visible) != buttonsEnabled)
            {
                openButtonAnimator.SetTrigger(buttonsEnabled ? AnimHash.Show : AnimHash.Hide);
                openButtonAnimator.SetBool(AnimHash.Visible, buttonsEnabled);
            }
        }
    }
}
