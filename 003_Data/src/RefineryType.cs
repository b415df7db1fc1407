/// <summary>
/// Thirty-two refinery kinds numbered by position from None at zero to CopperIngot at 31, so
/// inserting a member shifts every later value.
/// </summary>
public enum RefineryType
{
    None,
    Wood,
    Rock,
    Axe,
    Pickaxe,
    Sword,
    Trader,
    Tailor,
    Wool,
    Raft,
    Azurite,
    Amethyst,
    Ruby,
    Sulphur,
    Uranium,
    Diamond,
    Marble,
    Ship,
    HardPlank,
    TailorChestplate,
    TailorHelmet,
    HardRock,
    Milk,
    UniverseBuck,
    Coin,
    TraderWood,
    TraderRock,
    TraderAzurite,
    TraderMeat,
    TraderDiamond,
    Cookie,
    CopperIngot,
}
