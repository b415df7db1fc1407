/*
 * Four requirement kinds; Default, not None, is zero, so unset values read as Default.
 */
namespace Data.Tutorial
{
    public enum RequirementType
    {
        Default,
        None,
        Gather,
        ManualAction
    }
}
