/*
 * Drives the world-space buttons of a character hub for the main player. Initialize binds the
 * canvas to that player's camera and forces the open button hidden, OpenButton activates the hub,
 * and OfferButton marks it activated once.
 */
using UnityEngine;

public class CharacterHubUI : MonoBehaviour
{
    [Space, SerializeField] private Canvas canvas;
    [SerializeField] private GameObject offerButton;
    [SerializeField] private Animator offerButtonAnimator;
    [Header("Open Button")] [SerializeField] private GameObject openButton;
    [SerializeField] private Animator openButtonAnimator;
    [SerializeField] private TMPro.TextMeshProUGUI openButtonText;

    protected CharacterHub characterHub;
    protected bool initialized;
    protected bool buttonsEnabled = false;

    public void Initialize(CharacterHub characterHub)
    {
        this.characterHub = characterHub;
        canvas.worldCamera = LevelManager.I.CurrentLevel.MainPlayer.CameraController.Camera;
        ToggleButtons(false, true);
        initialized = true;
    }

    public void OpenButton()
    {
        characterHub.Activate(LevelManager.I.CurrentLevel.MainPlayer);
    }

    public void OfferButton()
    {
        if (characterHub.Activated) return;
        characterHub.Activated = true;
    }

    public void ToggleButtons(bool enable, bool force = false)
    {
        // Calls that repeat the same state are skipped unless force is set. Initialize forces its
        // call so the first hide runs whatever state the animator is in.
        if (buttonsEnabled == enable && !force) return;
        buttonsEnabled = enable;

        // The cached state is updated even when the button is inactive, but the animator is driven
        // only while the button is active in the hierarchy.
        if (openButton && openButton.activeInHierarchy)
        {
            // Comparing against the animator's Visible flag keeps a Show or Hide trigger from
            // firing twice.
            if (openButtonAnimator.GetBool(AnimHash.Visible) != buttonsEnabled)
            {
                openButtonAnimator.SetTrigger(buttonsEnabled ? AnimHash.Show : AnimHash.Hide);
                openButtonAnimator.SetBool(AnimHash.Visible, buttonsEnabled);
            }
        }
    }
}
