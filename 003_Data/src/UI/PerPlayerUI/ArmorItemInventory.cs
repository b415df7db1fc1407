namespace UI.PerPlayerUI
{
    /// <summary>
    /// Inventory screen entry for one armor type: hidden when the player does not own it, otherwise
    /// shown with its icon and level.
    /// </summary>
    public class ArmorItemInventory : ArmorItem
    {
        public override void Refresh()
        {
            if (PlayerInventory == null || !InsideInventory())
            {
                gameObject.SetActive(false);
                return;
            }

            GetItemSprite(sprite =>
            {
                icon.sprite = sprite;
            });
            // Shows the level one higher than stored, so a stored level 0 reads as 1.
            labelParams.SetParameterValue("param1", $" {GetItemLevel() + 1}", true);

            gameObject.SetActive(true);
        }
    }
}
