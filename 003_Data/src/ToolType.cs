/// <summary>
/// Six tool kinds, from None at zero to FishingRod at five.
/// </summary>
public enum ToolType
{
    None,
    Axe,
    Pickaxe,
    Sword,
    Universal,
    FishingRod
}
