/*
 * A construction panel that lists the resources the current stage needs, one row each, as
 * confirmed over total amount with a resource sprite, plus a prompt for the use action.
 * UpdateRequirements gathers the amounts synchronously. It then resolves each sprite name either
 * from an override or through an asynchronous resource-data load, builds the rich text once all
 * names are in, and publishes it only after every referenced sprite asset has loaded. Show and
 * Hide add and remove a settings listener, so the prompt follows the manual-actions setting only
 * while the panel is visible.
 */
using System.Linq;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConstructionUI : BillboardUI
{
    [Space, SerializeField] protected RectTransform requirementsRect;
    [SerializeField] protected float requirementsRowSize = 200.0f;
    [SerializeField] protected float requirementsPadding = 100.0f;
    [SerializeField] protected TextMeshProUGUI requirementsText;
    [SerializeField] private Localize interactionText;

    private bool _visible;
    private Construction _construction;
    private Tween _interactionTween;
    private const float InteractionTextAnimationDuration = 0.25f;

    public void Setup(Construction construction, Player player)
    {
        _construction = construction;
        // The prompt starts collapsed and the old requirement text is cleared before the panel
        // appears.
        interactionText.transform.localScale = Vector3.zero;
        requirementsText.text = "";
        base.Setup(player);
        UpdateRequirements();
    }

    public void UpdateRequirements()
    {
        // Nothing is shown for a locked or completed construction, or when the stage index has run
        // past the requirement list.
        if (!_construction.Unlocked || _construction.Completed || _construction.CurrentStage >= _construction.StageRequirements.Length)
            return;

        // Empty slots are dropped, so count, the row count and the three column arrays all match
        // the real resource rows.
        ResourceInfo[] currentResources = _construction.StageRequirements[_construction.CurrentStage].resources.Where(r => r.Type != ResourceType.None).ToArray();
        string text = "";

        int count = currentResources.Length;
        int amount = 0;
        // Counts resolved sprite names across both the immediate override path and the
        // asynchronous load callbacks; whichever path reaches count last builds the text.
        int spriteAssetAmount = 0;
        (string[] spriteAssets, string[] confirmedAmount, string[] totalAmount) stringDatas = (new string[count], new string[count], new string[count]);

        for (int i = 0; i < count; i++)
        {
            ResourceInfo resourceInfo = currentResources[i];
            // None slots are filtered out above, so every slot counted here increments
            // spriteAssetAmount.
            if (resourceInfo.Type == ResourceType.None) continue;
            Construction.RequiredResource requiredResource = _construction.CurrentResources[resourceInfo.Type];
            // Amounts are formatted here, before any callback runs, so the columns hold the
            // numbers from the time of the call. The total is rounded up.
            stringDatas.confirmedAmount[i] = requiredResource.confirmedAmount.FormatNumber();
            stringDatas.totalAmount[i] = requiredResource.totalAmount.FormatNumber(RoundingType.Up);
            // A per-iteration copy, so each asynchronous callback writes to its own slot.
            int index = i;

            if (resourceInfo.overrideSprite != null && resourceInfo.overrideSprite.Enabled)
            {
                spriteAssetAmount++;
                stringDatas.spriteAssets[index] = resourceInfo.overrideSprite.Value;

                // If every resource has an override sprite, the text is built inside this loop on
                // the last row.
                if (spriteAssetAmount == count)
                    ApplyText(stringDatas);
            }
            else
            {
                AssetData.LoadResourceData(resourceInfo.Type, resourceData =>
                {
                    spriteAssetAmount++;
                    stringDatas.spriteAssets[index] = resourceData.SpriteAsset;

                    if (spriteAssetAmount == count)
                        ApplyText(stringDatas);
                });
            }

            void ApplyText((string[] spriteAssets, string[] confirmedAmount, string[] totalAmount) columns)
            {
                // Rows are joined with <br>. Each row is the confirmed amount, the total at half
                // size, then a sprite tag with the Overlay suffix; for example, confirmed 5 of
                // total 10 with sprite name X gives 5<size=50%>/10</size> followed by the tag for
                // XOverlay.
                for (int j = 0; j < count; j++)
                {
                    if (j == 0)
                    {
                        if (resourceInfo.overrideSprite != null && resourceInfo.overrideSprite.Enabled)
                            text = $"<sprite=\"{columns.spriteAssets[j]}Overlay\" index=0>";
                        else
                            text = $"{columns.confirmedAmount[j]}<size=50%>/{columns.totalAmount[j]}</size><sprite=\"{columns.spriteAssets[j]}Overlay\" index=0>";
                    }
                    else
                    {
                        if (resourceInfo.overrideSprite != null && resourceInfo.overrideSprite.Enabled)
                            text += $"<sprite=\"{columns.spriteAssets[j]}Overlay\" index=0>";
                        else
                            text += $"<br>{columns.confirmedAmount[j]}<size=50%>/{columns.totalAmount[j]}</size><sprite=\"{columns.spriteAssets[j]}Overlay\" index=0>";
                    }

                    // The text is published only after count sprite assets have reported loaded,
                    // since amount is shared for the whole call.
                    AssetManager.LoadSpriteAsset($"SpriteAssets/LevelResources/{columns.spriteAssets[j]}Overlay.asset", () =>
                    {
                        amount++;
                        if (amount == count)
                            requirementsText.text = text;
                    });
                }
            }
        }

        // Height is set at once, before the text arrives, and the width is kept. With the default
        // sizes, 3 rows give 3 × 200 + 100 = 700.
        requirementsRect.sizeDelta = new Vector2(requirementsRect.sizeDelta.x, requirementsRowSize * currentResources.Length + requirementsPadding);
    }
    
    public void UpdateInteractionText()
    {
        // Passes the opposite of the prompt's current active state, so a prompt that was inactive
        // animates in.
        ToggleInteractionText(!interactionText.gameObject.activeInHierarchy);
    }

    public void ToggleInteractionText(bool value)
    {
        // The active state follows the manual-actions setting whatever value is; value only
        // chooses the scale animation.
        interactionText.gameObject.SetActive(SaveManager.I.Settings.ManualActionsEnabled);

        if (Player.User.TryGetTarget(out InputManagement.InputUser user))
        {
            // The prefix is this user's input sprite for the right button followed by a space, and
            // the term is use. Both are skipped if the input user is gone.
            interactionText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(user, "ButtonRight")} ";
            interactionText.SetTerm("use");
        }

        // Any running scale tween is stopped before the new one starts, so quick toggles do not
        // fight each other.
        _interactionTween?.Kill();
        _interactionTween = value
            ? interactionText.transform.DOScale(Vector3.one, InteractionTextAnimationDuration).SetEase(Ease.OutBack)
                .OnKill(() => { _interactionTween = null; })
            : interactionText.transform.DOScale(Vector3.zero, InteractionTextAnimationDuration).SetEase(Ease.InBack)
                .OnKill(() => { _interactionTween = null; });
    }

    public override void Hide(bool animate = true, System.Action onHidden = null)
    {
        // The listener is removed before hiding, so later settings changes no longer reach this
        // panel.
        EventManager.Events.OnSettingsChanged.RemoveListener(UpdateInteractionText);
        base.Hide(animate, onHidden);
    }

    protected override void Show(bool animate = true)
    {
        EventManager.Events.OnSettingsChanged.AddListener(UpdateInteractionText);
        base.Show(animate);
    }

    /// <summary>
    /// Left empty, so acquiring a movable object does not release a construction panel the way the
    /// base class does.
    /// </summary>
    protected override void OnPlayerMovableObjectChanged(MovableObject movableObject)
    {
    }
}
