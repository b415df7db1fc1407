/// <summary>
/// What dealt a hit. None is the zero value, so a kill without a cause counts as None. None and
/// Shark neither delay health regeneration nor show a damage pop-up; Debuff never stuns; Permanent
/// shows no pop-up.
/// </summary>
public enum AttackType
{
    None,
    Melee,
    Ability,
    Debuff,
    Permanent,
    Shark,
    Kraken
}
