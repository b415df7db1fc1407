/*
 * Vehicle billboard UI that shows a travel title with the player's input glyph and the travel
 * cost, colored by whether saved resources cover that cost. Setup stores the vehicle before
 * calling UpdateUI, which reads the cost from the vehicle's travel data each time it runs.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VehicleUI : BillboardUI
{
    [Space] [SerializeField] protected Color enoughResourcesColor = Color.green;
    [SerializeField] protected Color notEnoughResourcesColor = Color.red;
    [SerializeField] private Localize travelTitleText;
    [SerializeField] private TextMeshProUGUI travelCostText;

    private ResourceInfo _requirements;
    private Vehicle _vehicle;

    public virtual void Setup(Vehicle vehicle, Player player)
    {
        _vehicle = vehicle;
        base.Setup(player);
        
        UpdateUI(player);
    }

    public virtual void UpdateUI(Player player)
    {
        // If the player's user reference yields no target, the whole UI is left as it was.
        if (!player.User.TryGetTarget(out InputManagement.InputUser user)) return;
        
        _requirements = _vehicle.TravelData.TravelCost;

        if (travelTitleText)
        {
            var inputString = InputSpriteHandler.GetSpriteString(user, "ButtonRight", default(InputSpriteConfig));
            // The input glyph string plus a space is prefixed to the localized sail term.
            travelTitleText.TermPrefix = inputString + " ";
            travelTitleText.SetTerm("sail");
        }

        if (!travelCostText) return;
        
        // An amount at or above the cost counts as enough.
        var resourcesEnough = SaveManager.I.Resources.GetResourceAmount(_requirements.Type) >= _requirements.Amount;
        travelCostText.color = resourcesEnough ? enoughResourcesColor : notEnoughResourcesColor;
        
        // The color has already been applied, so a missing UI entry leaves only the cost text
        // unchanged.
        if (!AssetManager.I.Assets.GetResourceUIData(_requirements.Type, out AssetData.ResourceUIData resourceUIData))
            return;

        var amount = MathExt.FormatNumber(_requirements.Amount, RoundingType.Up);
        
        // The text is set inside the load callback, so it changes only once the asset has loaded.
        // For example, a SpriteAsset of Wood loads SpriteAssets/LevelResources/WoodOverlay.asset
        // and appends the WoodOverlay sprite tag after the formatted amount.
        AssetManager.LoadSpriteAsset("SpriteAssets/LevelResources/" + resourceUIData.SpriteAsset + "Overlay.asset", () =>
        {
            travelCostText.text = amount + $"<sprite=\"{resourceUIData.SpriteAsset}Overlay\" index=0>";
        });
    }
}
