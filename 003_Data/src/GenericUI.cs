/*
 * A billboard panel with one localized prompt: an input sprite for a configurable action followed
 * by a configurable term. The prompt is rebuilt whenever the panel is set up or the keys change.
 */
using I2.Loc;
using UnityEngine;

public class GenericUI : BillboardUI
{
    [SerializeField] private Localize interactionText;
    [SerializeField] private string textKey = "use";
    [SerializeField] private string inputActionKey = "ButtonRight";

    public override void Setup(Player player)
    {
        base.Setup(player);
        UpdateText();
    }

    /// <summary>
    /// Requires Setup to have run first, because UpdateText reads Player.
    /// </summary>
    public void SetText(string newTextKey, string newInputActionKey)
    {
        textKey = newTextKey;
        inputActionKey = newInputActionKey;
        UpdateText();
    }

    private void UpdateText()
    {
        // Without a live input user, the prompt keeps its previous text.
        if (!Player.User.TryGetTarget(out InputManagement.InputUser user)) return;
        interactionText.TermPrefix = $"{InputSpriteHandler.GetSpriteString(user, inputActionKey)} ";
        interactionText.SetTerm(textKey);
    }
}
