/*
 * Radial action choices: None at zero, then Inventory, Map and Boosters.
 */
namespace UI.Elements.Radial
{
    public enum PlayerUIRadialActionType
    {
        None,
        Inventory,
        Map,
        Boosters
    }
}
