/*
 * A billboard variant that plays a coming-soon panel through its own animator instead of the base
 * scale tweens. It fills a message with an inline sprite once the sprite asset has loaded, and
 * shows a random popup line when its button is pressed.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ComingSoonUI : BillboardUI
{
    [Space, SerializeField] private InfoPopup comingSoonInfoPopup;
    [SerializeField] private TextMeshProUGUI wellDone;
    [Space, SerializeField] private Animator comingSoonAnimator;
    [SerializeField] private AnimatorEventHandler comingSoonAnimatorEventHandler;

    void Awake()
    {
        canvas.worldCamera = LevelManager.I.CurrentLevel.MainPlayer.CameraController.Camera;
    }

    public void Show()
    {
        // An inactive object is only activated, with no Show trigger, while an active one gets the
        // trigger again.
        if (gameObject.activeInHierarchy)
            comingSoonAnimator.SetTrigger(AnimHash.Show);
        else
            gameObject.SetActive(true);

        AssetManager.LoadSpriteAsset("SpriteAssets/LevelResources/Meat.asset", () =>
        {
            // The text is set inside the load callback, so the sprite tag refers to an asset that
            // is already loaded.
            wellDone.text = "welldone <sprite=\"Meat\" index=0>";
        });
    }

    public void Hide()
    {
        comingSoonAnimator.SetTrigger(AnimHash.Hide);
    }

    public void ComingSoonButton()
    {
        string[] buttonTexts =
        {
            "chillOut", "patiencePlease", "stopIt", "holdOn",
            "weAreWorking", "itsComing"
        };

        comingSoonInfoPopup.Show(buttonTexts.GetRandomElement());
    }
}
