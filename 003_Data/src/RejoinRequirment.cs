/// <summary>
/// Two choices; Rejoin is zero, so it is the default value.
/// </summary>
public enum RejoinRequirment
{
    Rejoin,
    NoRejoin
}
