/*
 * Labels a player's billboard with P and the one-based index of the player's input user, and tints
 * the image, the title text or both with that user's color as chosen by the ColorTarget flags.
 */
using System;
using DG.Tweening;
using I2.Loc;
using InputManagement;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapPlayerUI : BillboardUI
{
    [SerializeField]
    private TextMeshProUGUI playerTitleText;
    
    [SerializeField]
    private ColorTarget colorTarget;
    [SerializeField]
    [ShowIf(nameof(ShouldShowImageField))]
    private Image imageToColor;

    private bool ShouldShowImageField()
    {
        return colorTarget.HasFlag(ColorTarget.Image);
    }

    public void SetPlayer(Player player)
    {
        // If the input user can no longer be resolved, the text and colors stay unchanged.
        if (!player.User.TryGetTarget(out InputUser user))
        {
            return;
        }

        // Index 0 becomes P1.
        playerTitleText.text = string.Format("P{0}", user.Index + 1);

        Color color = AssetManager.I.Assets.GetPlayerColor(user.Index);

        if (colorTarget.HasFlag(ColorTarget.Image))
        {
            imageToColor.color = color;
        }
        if (colorTarget.HasFlag(ColorTarget.Text))
        {
            playerTitleText.color = color;
        }
    }

    protected override void OnPlayerMovableObjectChanged(MovableObject movableObject)
    {
    }

    /// <summary>
    /// Flag values so Image and Text can be combined.
    /// </summary>
    [Flags]
    private enum ColorTarget
    {
        Image = 1 << 0,
        Text = 1 << 1,
    }
}
