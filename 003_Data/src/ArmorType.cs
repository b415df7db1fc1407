/// <summary>
/// Armor slots. The values are serialized and index the per-type refresh events, and None must stay
/// 0: the loops over Enum.GetValues skip it by value and by index.
/// </summary>
public enum ArmorType
{
    None,
    Chestplate,
    Helmet
}
