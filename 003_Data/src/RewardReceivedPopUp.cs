/*
 * Shows a received reward as an image, a title and optional amount text. For resource rewards,
 * particles fly to the resource panel while the panel's counter climbs from the start amount.
 * Setup fills the view, and Open plays a pop animation when the popup is already shown. Close
 * keeps the popup open with Skip set when the next popup queued in the PopUpManager sequence has
 * the same type, so consecutive rewards reuse one instance.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.Utilities;

using static PopUpManager;

public class RewardReceivedPopUp : PopUp
{
    private ResourcePanel _resourcePanel => GameUI.I.ResourcePanel;
    
    [SerializeField] Animator animator;

    [SerializeField] Image rewardImage;
    [SerializeField] TMP_Text rewardTitleLabel;
    [SerializeField] TMP_Text rewardAmountLabel;
    [SerializeField] GameObject rewardAmountObject;

    private int resourceAmountToShow;
    private ResourceType resourceType;

    public override void Open(bool onTop = false, int orderInLayer = 0)
    {
        // An already shown popup, left open by Close with Skip set, plays the pop trigger before
        // base Open runs again.
        if (Opened)
        {
            PopReward();
        }

        base.Open(onTop, orderInLayer);
    }

    public void Setup(Sprite rewardSprite, string rewardName, int resourceAmount, ResourceType resourceType, string SpriteAssetKey, int startAmount, Sprite uiParticleSprite)
    {
        this.resourceType = resourceType;
        resourceAmountToShow = startAmount;

        // The amount label is written only after the sprite asset loads, because the text embeds a
        // sprite from it by key.
        AssetManager.LoadSpriteAsset("SpriteAssets/LevelResources/" + SpriteAssetKey + ".asset", () =>
        {
            string amountString = resourceAmount.FormatNumber(RoundingType.Down) + "<sprite=\"" + SpriteAssetKey + "\" index=0>";
            SetRewardData(rewardSprite, rewardName, amountString);
        });
        // The panel first shows startAmount. One second later ReceiveResources raises it once per
        // particle.
        _resourcePanel.SetResource((resourceType), resourceAmountToShow, true);

        CoroutineExt.StartDelayed(GameUI.I, () => { ReceiveResources(resourceAmount, uiParticleSprite); }, 1f, true);
    }

    public void Setup(Sprite rewardSprite, string rewardName, int ticketAmount, int startAmount, Sprite uiParticleSprite)
    {
        // resourceType is not set here, so it keeps any earlier value.
        resourceAmountToShow = startAmount;

        AssetManager.LoadSpriteAsset("SpriteAssets/UI/Ticket.asset", () =>
        {
            string amountString = ticketAmount.FormatNumber(RoundingType.Down) + "<sprite=\"Ticket\" index=0>";
            SetRewardData(rewardSprite, rewardName, amountString);
        });

        _resourcePanel.Hide(true);
    }

    public void Setup(Sprite rewardSprite, string rewardName)
    {
        SetRewardData(rewardSprite, rewardName, string.Empty);
        _resourcePanel.Hide(true);
    }

    public void Setup(Sprite rewardSprite, string rewardName, string extraText)
    {
        SetRewardData(rewardSprite, rewardName, extraText);
        _resourcePanel.Hide(true);
    }

    public override void Close()
    {
        PopUpSequenceData popUpData = GameUI.I.PopUpManager.NextPopUpInSequence();

        // Opened stays true with Skip set, so the next Open passes the base guard instead of
        // returning.
        if (popUpData != null && popUpData.PopUpType == Type)
        {
            animator.SetTrigger(AnimHash.Hide);
            Skip = true;
            return;
        }

        base.Close();
    }

    private void ReceiveResources(int resourceAmount, Sprite resourceSprite)
    {
        // At most 40 particles are spawned: 250 resources gives 40 particles, and 12 gives 12.
        int maxParticles = Mathf.Clamp(resourceAmount, 0, 40);
        // maxParticles is at most 40, so the quotient is at most 1 and each particle adds exactly
        // 1 to the shown amount.
        int onUpdateAddAmount = (int)Mathf.Max(maxParticles / 40f, 1f);

        ParticleSettings particleSettings = new ParticleSettings(
            _resourcePanel.GetResourcePivot(resourceType), resourceSprite,
            0.1f, 0.4f, 0.25f, 30f, 6f, 0f);
        Vector2 spawnPos = rewardImage.rectTransform.position.WorldToCanvas(GameUI.I.UICamera, GameUI.I.CanvasRect);


        _resourcePanel.Show(true);
        _resourcePanel.Refresh(resourceType, true);

        // The index is captured now so that OnEndedResource hides the panel using the index from
        // this show.
        int cachedHideIndex = _resourcePanel.ShowIndex;

        GameUI.I.SpawnParticleCircle(particleSettings, maxParticles, spawnPos, 0.015f, () => { OnAddResource(onUpdateAddAmount); }, () => { OnEndedResource(cachedHideIndex); });
    }

    private void SetRewardData(Sprite rewardSprite, string rewardName, string extraText)
    {
        // Empty or whitespace text hides the amount row.
        rewardAmountObject.SetActive(!extraText.IsNullOrWhitespace());
        rewardAmountLabel.text = extraText;

        rewardImage.sprite = rewardSprite;
        rewardTitleLabel.text = rewardName;
    }

    private void OnAddResource(int addedValue)
    {
        resourceAmountToShow += addedValue;
        _resourcePanel.SetResource(resourceType, resourceAmountToShow, true);
    }

    private void OnEndedResource(int hideIndex)
    {
        _resourcePanel.Refresh(resourceType, true);
        _resourcePanel.HideAfterDelay(hideIndex, 0.5f);
    }

    private void PopReward()
    {
        animator.SetTrigger(AnimHash.Pop);
    }
}
